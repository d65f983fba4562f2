using System;
using System.Collections.Generic;
using System.Drawing;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class HistogramRenderer
  {
    public HistogramRenderer(int dim, List<ImageChannel> channels)
    {
      m_channels = channels;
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
    /// Draws nothing until m_bitmap is set. Backdrop and grid go down first, the histogram bitmap
    /// over them, then the min and max labels below.
    /// </summary>
    public void Render(Graphics graphics, int left, int top)
    {
      if (m_bitmap != null)
      {
        Pen graypen = new Pen(Color.FromArgb(64, Color.White));
        SolidBrush blackbrush = new SolidBrush(Color.FromArgb(128, Color.Black));
        Font smallfont =  new Font("Arial", 8f);
        SolidBrush whitebrush = new SolidBrush(Color.White);
        StringFormat strformat = new StringFormat();
        strformat.Alignment = StringAlignment.Far;
        strformat.LineAlignment = StringAlignment.Center;

        graphics.DrawRectangle(graypen, left, top, m_bitmap.Width, m_bitmap.Height);

        graphics.FillRectangle(blackbrush, left, top, m_bitmap.Width, m_bitmap.Height);

        int prev = 0;
        for(int i=0;i!=m_binmax;++i)
        {
          // Grid levels lie on a 1.5-based log scale: level i marks count 1.5^i - 1, truncated, so
          // i = 0, 1, 2, 3 give 0, 0, 1, 2.
          Double loggamma = Math.Log(1.5);
          int data = (int)Math.Exp(i*loggamma) - 1;
          // Level i sits at bitmap height times i over m_binmax above the bottom edge, so level
          // m_binmax would reach the top.
          int h = (int)((m_bitmap.Height + top) - m_bitmap.Height*Math.Log(data + 1)/loggamma/m_binmax);
          // Skips a level closer than 20 pixels to the last drawn line so the labels do not
          // overlap. prev starts at 0, so a line within 20 pixels of y = 0 is never drawn.
          if (Math.Abs(prev - h) > 20)
          {
            // Far alignment puts the count label's right edge at left, just outside the plot.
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
        // Min and max value labels are centred on the left and right edges, just under the bitmap.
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
