using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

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
    /// <summary>
    /// Composes the enabled channels of data into a bitmap, one pixel per x and y. A channel with
    /// m_autoscaling first takes m_min and m_max from its own data.
    /// </summary>
    public Bitmap Render(int[,,] data)
    {
      int x, y, c, nc = m_channels.Count;
      for(c=0;c!=nc;++c)
      {
        if (m_channels[c].m_autoscaling)
        {
          m_channels[c].m_min = GetValues(data, m_dim, c).Min();
          m_channels[c].m_max = GetValues(data, m_dim, c).Max();
        }
      }

      Bitmap bitmap = new Bitmap(GetSize(data, m_dim, 0), GetSize(data, m_dim, 1));
      int[] values = new int[nc];
      for(x=0;x!=bitmap.Width;++x)
      {
        for(y=0;y!=bitmap.Height;++y)
        {
          for(c=0;c!=nc;++c)
          {
            values[c] = GetValue(data, m_dim, x, y, c);
          }
          bitmap.SetPixel(x, y, GetColor(m_channels, values));
        }
      }
      return bitmap;
    }
    /// <summary>
    /// The colour of one value per channel: the sum over the enabled channels of level times
    /// (m_r, m_g, m_b), each component capped at 255.
    /// </summary>
    public static Color GetColor(List<ImageChannel> channels, int[] values)
    {
      double r = 0.0, g = 0.0, b = 0.0;
      for(int c=0;c!=channels.Count;++c)
      {
        if (channels[c].m_enabled)
        {
          double level = channels[c].GetLevel(values[c]);
          r += level*channels[c].m_r;
          g += level*channels[c].m_g;
          b += level*channels[c].m_b;
        }
      }
      return Color.FromArgb((int)Math.Min(r, 255.0), (int)Math.Min(g, 255.0), (int)Math.Min(b, 255.0));
    }
    /// <summary>
    /// The value of channel c at x, y, where the channel index runs along dim and x and y along
    /// the other two axes, in their order.
    /// </summary>
    internal static int GetValue(int[,,] data, int dim, int x, int y, int c)
    {
      switch (dim)
      {
        case 0: return data[c, x, y];
        case 1: return data[x, c, y];
        default: return data[x, y, c];
      }
    }
    /// <summary>
    /// The length of data along x (i = 0) or y (i = 1), the axes other than dim.
    /// </summary>
    internal static int GetSize(int[,,] data, int dim, int i)
    {
      return data.GetLength(i < dim ? i : i + 1);
    }
    internal static IEnumerable<int> GetValues(int[,,] data, int dim, int c)
    {
      for(int x=0;x!=GetSize(data, dim, 0);++x)
      {
        for(int y=0;y!=GetSize(data, dim, 1);++y)
        {
          yield return GetValue(data, dim, x, y, c);
        }
      }
    }
    private List<ImageChannel> m_channels;
    private int m_dim;
  }
}
