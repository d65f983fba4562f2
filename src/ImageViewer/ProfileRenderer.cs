using System.Collections.Generic;
using System.Drawing;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class ProfileRenderer
  {
    public ProfileRenderer(int dim, List<ImageChannel> channels, int height)
    {
      m_channels = channels;
      m_channeldim = dim;
      m_height = height;
    }
    /// <summary>
    /// Without a height argument the profile is 100 pixels high.
    /// </summary>
    public ProfileRenderer(int dim, List<ImageChannel> channels)
    {
      m_channels = channels;
      m_channeldim = dim;
      m_height = 100;
    }
    /// <summary>
    /// This overload leaves m_channels null, so AddChannel throws until a list is supplied.
    /// </summary>
    public ProfileRenderer(int dim)
    {
      m_channeldim = dim;
      m_height = 100;
    }
    public void AddChannel(ImageChannel channel)
    {
      m_channels.Add(channel);
    }
    private int m_channeldim;
    private List<ImageChannel> m_channels;
    private Bitmap m_bitmap;
    private int m_valmin;
    private int m_valmax;
    private int m_dist;
    private int m_height;
  }
}
