using System.Collections.Generic;
using System.Drawing;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class FlatProfileRenderer
  {
    /// <summary>
    /// The caller's channel list is kept by reference, not copied. Height is given in pixels; the
    /// other overload uses 100.
    /// </summary>
    public FlatProfileRenderer(List<ImageChannel> channels, int height)
    {
      m_channels = channels;
      m_height = height;
    }
    public FlatProfileRenderer(List<ImageChannel> channels)
    {
      m_channels = channels;
      m_height = 100;
    }
    public void AddChannel(ImageChannel channel)
    {
      m_channels.Add(channel);
    }
    private List<ImageChannel> m_channels;
    private Bitmap m_bitmap;
    private int m_height;
  }
}
