using System.Collections.Generic;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class ChannelRenderer
  {
    public ChannelRenderer(int dim, List<ImageChannel> channels)
    {
      // The caller's list is kept by reference, so later changes to it are seen here too.
      m_channels = channels;
      m_dim = dim;
    }
    /// <summary>
    /// This overload leaves m_channels null, so AddChannel throws until a list is supplied another
    /// way.
    /// </summary>
    public ChannelRenderer(int dim)
    {
      m_dim = dim;
    }
    public void AddChannel(ImageChannel channel)
    {
      m_channels.Add(channel);
    }
    private List<ImageChannel> m_channels;
    private int m_dim;
  }
}
