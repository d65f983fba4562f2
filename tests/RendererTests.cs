/*
 * Checks the four renderers against hand-computed pixels. Data builds int[x, y, channel] arrays
 * from one function per channel, Draw renders onto a black 320 × 130 bitmap, and IsRed, RedTop and
 * AnyGreen read the result by colour thresholds. Each test disables a channel to show that it
 * drops out of the drawn output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ImageViewer;
using Xunit;

/// <summary>
/// The renderers, on data laid out as the viewer lays it out: int[x, y, channel], channel dim 2.
/// </summary>
public class RendererTests
{
  static int[,,] Data(int nx, int ny, params Func<int, int, int>[] channels)
  {
    int[,,] data = new int[nx, ny, channels.Length];
    for(int x=0;x!=nx;++x)
      for(int y=0;y!=ny;++y)
        for(int c=0;c!=channels.Length;++c)
          data[x, y, c] = channels[c](x, y);
    return data;
  }

  static Bitmap Draw(Action<Graphics> render)
  {
    Bitmap bitmap = new Bitmap(320, 130);
    using (Graphics graphics = Graphics.FromImage(bitmap))
    {
      graphics.Clear(Color.Black);
      render(graphics);
    }
    return bitmap;
  }

  /// <summary>
  /// Red means R of at least 100 and more than 60 above G, so black, yellow and green pixels never
  /// count.
  /// </summary>
  static bool IsRed(Color color) { return color.R >= 100 && color.R > color.G + 60; }

  /// <summary>
  /// The first row from the top at which column x is red, or -1.
  /// </summary>
  static int RedTop(Bitmap bitmap, int x)
  {
    for(int y=0;y!=bitmap.Height;++y)
      if (IsRed(bitmap.GetPixel(x, y)))
        return y;
    return -1;
  }

  static bool AnyGreen(Bitmap bitmap)
  {
    for(int x=0;x!=bitmap.Width;++x)
      for(int y=0;y!=bitmap.Height;++y)
        if (bitmap.GetPixel(x, y).G >= 100 && bitmap.GetPixel(x, y).G > bitmap.GetPixel(x, y).R + 60)
          return true;
    return false;
  }

  [Fact]
  public void ChannelsAddUpCappedWithGamma()
  {
    // Red, linear over 0...200; orange, gamma 100 over 0...100.
    List<ImageChannel> channels = new List<ImageChannel> {
      new ImageChannel(0, 200, 0, 255, 0, 0), new ImageChannel(0, 100, 100, 200, 100, 0)};
    // Pixel 0: 100/200 of 255 gives red 127. Pixel 1: 300 caps red at 255, and 100 of 100 adds
    // orange (200, 100, 0), so red stays capped at 255. Pixel 2: only orange is lit, at 25/100.
    int[] a = {100, 300, 0}, b = {0, 100, 25};
    Bitmap bitmap = new ChannelRenderer(2, channels).Render(Data(3, 1, (x, y) => a[x], (x, y) => b[x]));
    Assert.Equal(Color.FromArgb(127, 0, 0).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
    Assert.Equal(Color.FromArgb(255, 100, 0).ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
    // 0.25^exp(-1) = 0.6005
    Assert.Equal(Color.FromArgb(120, 60, 0).ToArgb(), bitmap.GetPixel(2, 0).ToArgb());

    channels[0].m_enabled = false;
    bitmap = new ChannelRenderer(2, channels).Render(Data(3, 1, (x, y) => a[x], (x, y) => b[x]));
    // With red disabled, pixel 1 is orange alone.
    Assert.Equal(Color.FromArgb(200, 100, 0).ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
  }

  [Fact]
  public void AutoscalingTakesTheRangeOfTheChannelsData()
  {
    List<ImageChannel> channels = new List<ImageChannel> {new ImageChannel(0, 255, 0, 0, 0, 255, true)};
    // The values 10, 20 and 30 run down the column. Autoscaling sets min 10 and max 30, so 20 sits
    // halfway, at 127.
    Bitmap bitmap = new ChannelRenderer(2, channels).Render(Data(1, 3, (x, y) => 10 + 10*y));
    Assert.Equal(new int[] {10, 30}, new int[] {channels[0].m_min, channels[0].m_max});
    Assert.Equal(new int[] {0, 127, 255}, new int[] {bitmap.GetPixel(0, 0).B, bitmap.GetPixel(0, 1).B, bitmap.GetPixel(0, 2).B});
  }

  [Fact]
  public void HistogramShowsTheEnabledChannelsOnALogScale()
  {
    // Red: three 0s and one 255. Green, disabled, would widen the range to 300.
    List<ImageChannel> channels = new List<ImageChannel> {
      new ImageChannel(0, 255, 0, 255, 0, 0), new ImageChannel(0, 255, 0, 0, 255, 0)};
    channels[1].m_enabled = false;
    HistogramRenderer histogram = new HistogramRenderer(2, channels);
    histogram.SetData(Data(2, 2, (x, y) => x + y == 2 ? 255 : 0, (x, y) => 300));
    Bitmap bitmap = Draw(graphics => histogram.Render(graphics, 40, 0));
    // Largest count 3 gives m_binmax 4 (1.5^4 - 1 >= 3): count 3 reaches 85 of 100 pixels, count
    // 1 reaches 42.
    Assert.Equal(100 - 85, RedTop(bitmap, 40));
    Assert.Equal(100 - 42, RedTop(bitmap, 40 + 255));
    Assert.Equal(-1, RedTop(bitmap, 40 + 100));
    Assert.False(AnyGreen(bitmap));
  }

  [Fact]
  public void ProfileSamplesTheLineAndTheFlatProfileColoursThem()
  {
    List<ImageChannel> channels = new List<ImageChannel> {
      new ImageChannel(0, 34, 0, 255, 0, 0), new ImageChannel(0, 255, 0, 0, 255, 0)};
    channels[1].m_enabled = false;
    ProfileRenderer profile = new ProfileRenderer(2, channels, 11);
    // A line of length 5 from (0, 0) to (3, 4): 6 samples, each the nearest pixel.
    int[][] samples = profile.SetLine(Data(4, 5, (x, y) => 10*x + y, (x, y) => 255), new Point(0, 0), new Point(3, 4));
    // Steps of a fifth along (3, 4) land at (0.6, 0.8), (1.2, 1.6), (1.8, 2.4) and (2.4, 3.2).
    // These round to the pixels (1, 1), (1, 2), (2, 2) and (2, 3), whose values 10x + y are 11,
    // 12, 22 and 23.
    Assert.Equal(new int[] {0, 11, 12, 22, 23, 34}, Array.ConvertAll(samples, s => s[0]));
    // The disabled green channel is still sampled; only the drawing leaves it out.
    Assert.Equal(new int[] {255, 255, 255, 255, 255, 255}, Array.ConvertAll(samples, s => s[1]));

    // The range is that of the red samples: 0 at the bottom row (10), 34 at the top (0).
    Bitmap bitmap = Draw(graphics => profile.Render(graphics, 40, 0));
    Assert.True(IsRed(bitmap.GetPixel(40, 10)));
    Assert.Equal(0, RedTop(bitmap, 45));
    Assert.False(AnyGreen(bitmap));

    FlatProfileRenderer flat = new FlatProfileRenderer(channels, 1);
    flat.SetSamples(samples);
    bitmap = Draw(graphics => flat.Render(graphics, 0, 0));
    // Each sample becomes one column, with red scaled by the channel's 0...34 range: 11/34 × 255 =
    // 82.5 gives 82, and 23/34 × 255 = 172.5 gives 172.
    Assert.Equal(new int[] {0, 82, 90, 165, 172, 255}, new int[] {bitmap.GetPixel(0, 0).R, bitmap.GetPixel(1, 0).R,
      bitmap.GetPixel(2, 0).R, bitmap.GetPixel(3, 0).R, bitmap.GetPixel(4, 0).R, bitmap.GetPixel(5, 0).R});
    // The disabled green channel adds nothing.
    Assert.Equal(0, bitmap.GetPixel(5, 0).G);
  }
}
