using System;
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
    /// <summary>
    /// Samples data along the line from one end to the other: m_dist samples, the line's length
    /// rounded plus 1, each the nearest pixel. Draws each enabled channel's samples into m_bitmap,
    /// m_valmin at the bottom and m_valmax at the top, and returns the samples, position by
    /// channel.
    /// </summary>
    public int[][] SetLine(int[,,] data, Point from, Point to)
    {
      int i, c, nc = m_channels.Count;
      m_dist = (int)Math.Round(Math.Sqrt((double)(to.X - from.X)*(to.X - from.X) + (double)(to.Y - from.Y)*(to.Y - from.Y))) + 1;
      m_valmin = int.MaxValue;
      m_valmax = int.MinValue;
      int[][] samples = new int[m_dist][];
      for(i=0;i!=m_dist;++i)
      {
        double t = m_dist > 1 ? (double)i/(m_dist - 1) : 0.0;
        int x = (int)Math.Round(from.X + t*(to.X - from.X));
        int y = (int)Math.Round(from.Y + t*(to.Y - from.Y));
        samples[i] = new int[nc];
        for(c=0;c!=nc;++c)
        {
          samples[i][c] = ChannelRenderer.GetValue(data, m_channeldim, x, y, c);
          if (m_channels[c].m_enabled)
          {
            m_valmin = Math.Min(m_valmin, samples[i][c]);
            m_valmax = Math.Max(m_valmax, samples[i][c]);
          }
        }
      }
      if (m_valmin > m_valmax)
      {
        // No channel is enabled.
        m_valmin = 0;
        m_valmax = 0;
      }

      double scale = m_valmax > m_valmin ? (m_height - 1.0)/(m_valmax - m_valmin) : 0.0;
      m_bitmap = new Bitmap(m_dist, m_height);
      using (Graphics graphics = Graphics.FromImage(m_bitmap))
      {
        for(c=0;c!=nc;++c)
        {
          if (m_channels[c].m_enabled)
          {
            Pen pen = new Pen(Color.FromArgb(m_channels[c].m_r, m_channels[c].m_g, m_channels[c].m_b));
            for(i=1;i<m_dist;++i)
            {
              graphics.DrawLine(pen, i - 1, (float)(m_height - 1 - (samples[i - 1][c] - m_valmin)*scale),
                i, (float)(m_height - 1 - (samples[i][c] - m_valmin)*scale));
            }
          }
        }
      }
      return samples;
    }
    /// <summary>
    /// Draws nothing until SetLine is called. Backdrop first, the profile bitmap over it, then
    /// m_valmax and m_valmin as labels at the top and bottom of its left edge.
    /// </summary>
    public void Render(Graphics graphics, int left, int top)
    {
      if (m_bitmap != null)
      {
        using Pen graypen = new Pen(Color.FromArgb(64, Color.White));
        using SolidBrush blackbrush = new SolidBrush(Color.FromArgb(128, Color.Black));
        using Font smallfont =  new Font("Arial", 8f);
        using SolidBrush whitebrush = new SolidBrush(Color.White);
        using StringFormat strformat = new StringFormat();
        strformat.Alignment = StringAlignment.Far;
        strformat.LineAlignment = StringAlignment.Center;

        graphics.DrawRectangle(graypen, left, top, m_bitmap.Width, m_bitmap.Height);
        graphics.FillRectangle(blackbrush, left, top, m_bitmap.Width, m_bitmap.Height);
        graphics.DrawImage(m_bitmap, left, top);
        graphics.DrawString(string.Format("{0}", m_valmax), smallfont, whitebrush, left, top, strformat);
        graphics.DrawString(string.Format("{0}", m_valmin), smallfont, whitebrush, left, top + m_height, strformat);
      }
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
