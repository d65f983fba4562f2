using System;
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
    /// <summary>
    /// The level 0...1 that value v shows at: (v - m_min)/(m_max - m_min), held within 0...1 and
    /// raised to the power exp(-m_gamma/100), so gamma 0 is linear.
    /// </summary>
    public double GetLevel(int v)
    {
      double level = (double)(v - m_min)/(m_max - m_min);
      // Written so that 0/0 (v = m_min = m_max) gives 0 too.
      if (!(level > 0.0)) level = 0.0;
      if (level > 1.0) level = 1.0;
      return Math.Pow(level, Math.Exp(-m_gamma/100.0));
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
