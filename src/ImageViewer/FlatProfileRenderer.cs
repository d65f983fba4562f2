/*
 * Paints a colour strip with one pixel column per profile sample, each column coloured by
 * ChannelRenderer.GetColor using the same channel settings as the image. SetSamples rebuilds the
 * strip, and Render draws it at a given spot; Render draws nothing until SetSamples has run.
 */
using System.Collections.Generic;
using System.Drawing;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class FlatProfileRenderer
  {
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
    /// <summary>
    /// Makes m_bitmap one column per sample (position by channel, as ProfileRenderer.SetLine gives
    /// them), each the colour that the image view gives those values.
    /// </summary>
    public void SetSamples(int[][] samples)
    {
      m_bitmap = new Bitmap(samples.GetLength(0), m_height);
      using (Graphics graphics = Graphics.FromImage(m_bitmap))
      {
        for(int i=0;i!=samples.GetLength(0);++i)
        {
          // samples[i] is read at the index of each enabled channel, so it needs an entry for
          // every such index; each column spans the full m_height.
          graphics.FillRectangle(new SolidBrush(ChannelRenderer.GetColor(m_channels, samples[i])), i, 0, 1, m_height);
        }
      }
    }
    public void Render(Graphics graphics, int left, int top)
    {
      if (m_bitmap != null)
      {
        graphics.DrawImage(m_bitmap, left, top);
      }
    }
    private List<ImageChannel> m_channels;
    private Bitmap m_bitmap;
    private int m_height;
  }
}
