/*
 * Builds a log-scaled histogram of the enabled channels and draws it over a labelled grid. SetData
 * finds the common value range, counts each channel's values into 256 bins, and paints a
 * half-transparent bar per bin into a 256 by 100 bitmap. It keeps the range and the level count
 * m_binmax. Render must follow SetData: until then it draws nothing, and it reuses those fields to
 * place the grid and the range labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class HistogramRenderer
  {
    public HistogramRenderer(int dim, List<ImageChannel> channels)
    {
      m_channels = channels;
      // The axis of the data array that indexes channels, passed on to ChannelRenderer.GetValues.
      m_channeldim = dim;
    }
    public HistogramRenderer(int dim)
    {
      m_channeldim = dim;
    }
    public void AddChannel(ImageChannel channel)
    {
      m_channels.Add(channel);
    }
    /// <summary>
    /// Computes the histogram of the enabled channels of data: 256 bins spanning m_valmin to
    /// m_valmax, a bar per channel and bin in m_bitmap, and m_binmax, the levels of Render's grid.
    /// </summary>
    public void SetData(int[,,] data)
    {
      int c, bin, maxcount = 0, nc = m_channels.Count;
      // Both bounds start at opposite extremes, so the first enabled value sets both of them.
      m_valmin = int.MaxValue;
      m_valmax = int.MinValue;
      for(c=0;c!=nc;++c)
      {
        if (m_channels[c].m_enabled)
        {
          m_valmin = Math.Min(m_valmin, ChannelRenderer.GetValues(data, m_channeldim, c).Min());
          m_valmax = Math.Max(m_valmax, ChannelRenderer.GetValues(data, m_channeldim, c).Max());
        }
      }
      if (m_valmin > m_valmax)
      {
        // No channel is enabled.
        m_valmin = 0;
        m_valmax = 0;
      }

      int[,] counts = new int[nc, 256];
      for(c=0;c!=nc;++c)
      {
        if (m_channels[c].m_enabled)
        {
          foreach (int v in ChannelRenderer.GetValues(data, m_channeldim, c))
          {
            // Offsets are scaled over the range's width plus one, so m_valmax lands in bin 255 and
            // never in 256; with 0...1023, v = 1023 gives 1023*256/1024 = 255. The long casts keep
            // the range and the product from overflowing int.
            bin = (int)((long)(v - m_valmin)*256/((long)m_valmax - m_valmin + 1));
            maxcount = Math.Max(maxcount, ++counts[c, bin]);
          }
        }
      }
      // The smallest level count whose top grid level, 1.5^m_binmax - 1, holds the largest count.
      for(m_binmax=1;Math.Pow(1.5, m_binmax) - 1 < maxcount;++m_binmax);

      m_bitmap = new Bitmap(256, 100);
      using (Graphics graphics = Graphics.FromImage(m_bitmap))
      {
        for(c=0;c!=nc;++c)
        {
          if (m_channels[c].m_enabled)
          {
            // Partly transparent, so overlapping channels stay visible.
            SolidBrush brush = new SolidBrush(Color.FromArgb(128, m_channels[c].m_r, m_channels[c].m_g, m_channels[c].m_b));
            for(bin=0;bin!=256;++bin)
            {
              // A bar's height is log base 1.5 of count + 1, divided by m_binmax; with maxcount
              // 10, m_binmax is 6, so a count of 10 gives 100*5.91/6, about 98 pixels, and an
              // empty bin gives 0.
              int h = (int)(m_bitmap.Height*Math.Log(counts[c, bin] + 1)/Math.Log(1.5)/m_binmax);
              graphics.FillRectangle(brush, bin, m_bitmap.Height - h, 1, h);
            }
          }
        }
      }
    }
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

        int prev = 0;
        // Grid level i is floor(1.5^i) - 1, placed at the height a bar of that count would reach;
        // a line and label are drawn only when more than 20 pixels from the last one drawn.
        for(int i=0;i!=m_binmax;++i)
        {
          Double loggamma = Math.Log(1.5);
          int data = (int)Math.Exp(i*loggamma) - 1;
          int h = (int)((m_bitmap.Height + top) - m_bitmap.Height*Math.Log(data + 1)/loggamma/m_binmax);
          if (Math.Abs(prev - h) > 20)
          {
            graphics.DrawString(string.Format("{0}", data), smallfont, whitebrush, left, h, strformat);
            graphics.DrawLine(graypen, left, h, m_bitmap.Width + left, h);
            prev = h;
          }
        }

        graphics.DrawImage(m_bitmap, left, top);

        strformat.Alignment = StringAlignment.Center;
        strformat.LineAlignment = StringAlignment.Near;
        float y = top;
        float x = left;
        // The range ends are centred under the left and right edges, just below the bitmap.
        graphics.DrawString(string.Format("{0}", m_valmin), smallfont, whitebrush, x, m_bitmap.Height + y, strformat);
        graphics.DrawString(string.Format("{0}", m_valmax), smallfont, whitebrush, x + m_bitmap.Width, m_bitmap.Height + y, strformat);
      }
    }
    private int m_channeldim;
    private List<ImageChannel> m_channels;
    private Bitmap m_bitmap;
    private int m_binmax;
    private int m_valmin;
    private int m_valmax;
  }
}
