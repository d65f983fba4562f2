using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class ImageChannel
  {
    public ImageChannel(int mi, int ma, int gamma, int r, int g, int b, bool autoscaling)
    {
      m_min = mi;
      m_max = ma;
      m_gamma = gamma;
      m_r = r;
      m_g = g;
      m_b = b;
      m_autoscaling = autoscaling;
      m_enabled = true;
    }
    /// <summary>
    /// This overload leaves m_autoscaling false, as do the two below.
    /// </summary>
    public ImageChannel(int mi, int ma, int gamma, int r, int g, int b)
    {
      m_min = mi;
      m_max = ma;
      m_gamma = gamma;
      m_r = r;
      m_g = g;
      m_b = b;
      m_enabled = true;
    }
    /// <summary>
    /// Colour defaults to white (255,255,255), so the channel displays as grey levels.
    /// </summary>
    public ImageChannel(int mi, int ma, int gamma)
    {
      m_min = mi;
      m_max = ma;
      m_gamma = gamma;
      m_r = 255;
      m_g = 255;
      m_b = 255;
      m_enabled = true;
    }
    public ImageChannel(int mi, int ma)
    {
      m_min = mi;
      m_max = ma;
      // Gamma defaults to 0 here; the other fields follow the three-argument overload.
      m_gamma = 0;
      m_r = 255;
      m_g = 255;
      m_b = 255;
      m_enabled = true;
    }
    public int m_min;
    public int m_max;
    public int m_gamma;
    public int m_r;
    public int m_g;
    public int m_b;
    public bool m_autoscaling;
    public bool m_enabled;
  }
}
