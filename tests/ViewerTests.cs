/*
 * Drives the main window, its properties dialog and Module1's helpers on small generated files. A
 * 2 × 2 two-channel configuration is written to a per-run temporary folder, and the form opens it
 * from its arguments. View captures the picture box through DrawToBitmap, so tests read view
 * pixels at zoom 10. Modal dialogs are handled by OnDialog's timer, which is armed before the call
 * that blocks. Parallel runs are off because the environment variable, the registry folder and the
 * files are shared.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ImageViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The main window, its dialog and Module1's helpers. The registry lives in a temporary folder of
/// the tests' own (Mono reads MONO_REGISTRY_PATH), emptied before each test.
/// </summary>
public class ViewerTests
{
  /// <summary>
  /// One folder per run, named by a new GUID and shared by every test in the class; configurations
  /// written under the same name overwrite each other.
  /// </summary>
  static readonly string s_dir = Path.Combine(Path.GetTempPath(), "ImageViewer.Tests." + Guid.NewGuid());

  public ViewerTests()
  {
    Directory.CreateDirectory(s_dir);
    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_dir, "registry"));
    // Deleting the "ndView" subtree gives each test an empty recent list. The false argument means
    // no error if the subtree is already gone.
    Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software").DeleteSubKeyTree("ndView", false);
  }

  /// <summary>
  /// A 2 x 2 configuration, zoom 10: a red channel lit at (0, 0) and (0, 1), a green one at (1, 0)
  /// and (0, 1), so the view is red, green, yellow and black.
  /// </summary>
  static string WriteConfiguration(string name, string pixelsize)
  {
    WriteImage("red.png", 255, 0, 255, 0);
    WriteImage("green.png", 0, 255, 255, 0);
    string path = Path.Combine(s_dir, name);
    // pixelsize is spliced in as raw XML, and with "" the sizes default to 0. The tests expect
    // wavelength 700 to map to pure red and 510 to pure green.
    File.WriteAllText(path, "<configuration><zoom>10</zoom>" + pixelsize +
      "<channel><file>red.png</file><wavelength>700</wavelength></channel>" +
      "<channel><file>green.png</file><wavelength>510</wavelength></channel></configuration>");
    return path;
  }

  static void WriteImage(string name, params int[] levels)
  {
    using (Bitmap bitmap = new Bitmap(2, 2))
    {
      for(int i=0;i!=4;++i)
      {
        // i%2 is x and i/2 is y. R, G and B are equal, so the viewer's average gives back the
        // level.
        bitmap.SetPixel(i%2, i/2, Color.FromArgb(levels[i], levels[i], levels[i]));
      }
      bitmap.Save(Path.Combine(s_dir, name));
    }
  }

  static Bitmap View(Form form)
  {
    Control view = form.Controls.Find("pictureView", true)[0];
    Bitmap bitmap = new Bitmap(view.Width, view.Height);
    // The captured picture includes everything Paint draws, so the panels beside the image are
    // there too.
    view.DrawToBitmap(bitmap, new Rectangle(0, 0, view.Width, view.Height));
    return bitmap;
  }

  static ToolStripMenuItem Menu(Form form, int menu, int item)
  {
    // File's item 0 is Open..., and item 1 is the newest recent entry. Channels' items follow the
    // configuration's channel order.
    return (ToolStripMenuItem)((ToolStripMenuItem)form.MainMenuStrip.Items[menu]).DropDownItems[item];
  }

  /// <summary>
  /// Hands the next modal dialog to act, from a timer that ticks in the dialog's message loop.
  /// </summary>
  static void OnDialog(Action<Form> act)
  {
    // A WinForms Timer ticks through the UI thread's message loop, which keeps running inside
    // ShowDialog or MessageBox.Show. So the timer must be started before the blocking call, and it
    // stops before act so that act runs only once.
    Timer timer = new Timer();
    timer.Interval = 50;
    timer.Tick += (sender, e) => {
      foreach (Form form in Application.OpenForms)
      {
        if (form.Modal)
        {
          timer.Stop();
          act(form);
          return;
        }
      }
    };
    timer.Start();
  }

  static object Recent(int i)
  {
    // Recent values are named by their index, starting at "0".
    return Module1.GetRegistry("configurations").GetValue(string.Format("{0}", i));
  }

  [Fact]
  public void OpeningShowsTheChannelsAndRecordsTheConfiguration()
  {
    string path = WriteConfiguration("good.xml", "");
    using (formImageViewer form = new formImageViewer(new string[] {path}))
    {
      Bitmap view = View(form);
      // At zoom 10 each image pixel is a 10 × 10 block, so (5, 5) is pixel (0, 0) and (15, 15) is
      // pixel (1, 1).
      Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), view.GetPixel(5, 5).ToArgb());
      Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), view.GetPixel(15, 5).ToArgb());
      Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), view.GetPixel(5, 15).ToArgb());
      Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), view.GetPixel(15, 15).ToArgb());
      // The histogram beside the image, 48 pixels to its right: bars in the last bin.
      Assert.NotEqual(Color.Black.ToArgb(), view.GetPixel(20 + 48 + 255, 100).ToArgb());
      Assert.Equal(path, Recent(0));
      Assert.Equal(path, Menu(form, 0, 1).Text);

      // Channels > green.png switches the green channel off.
      Menu(form, 1, 1).PerformClick();
      // CheckOnClick unchecks the item and disables green, so the yellow pixel (0, 1) turns red.
      Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), View(form).GetPixel(5, 15).ToArgb());
    }
  }

  [Fact]
  public void ABrokenConfigurationLeavesViewAndRecentListAsTheyWere()
  {
    string broken = Path.Combine(s_dir, "broken.xml");
    File.WriteAllText(broken, "<configuration><channel><file>missing.png</file></channel></configuration>");
    // broken.xml is added first, so opening good.xml pushes it to position 1, which is File's item
    // 2.
    Module1.AddRecent("configurations", broken, 8);
    string path = WriteConfiguration("good.xml", "");
    using (formImageViewer form = new formImageViewer(new string[] {path}))
    {
      string message = null;
      // The modal dialog is the message box Open shows on failure, so message is set only if that
      // box appeared.
      OnDialog(dialog => { message = dialog.Text; dialog.Close(); });
      // File > broken.xml, the second recent configuration.
      Menu(form, 0, 2).PerformClick();
      Assert.NotNull(message);
      // Pixel (0, 1) is still yellow, so the previous configuration's view remains.
      Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), View(form).GetPixel(5, 15).ToArgb());
      Assert.Equal(path, Recent(0));
      Assert.Equal(broken, Recent(1));
      Assert.Null(Recent(2));
    }
  }

  [Fact]
  public void DraggingALineShowsItsFlatProfile()
  {
    using (formImageViewer form = new formImageViewer(new string[] {WriteConfiguration("line.xml", "")}))
    {
      Control view = form.Controls.Find("pictureView", true)[0];
      foreach (string handler in new string[] {"OnMouseDown", "OnMouseMove", "OnMouseUp"})
      {
        // OnMouseDown and the others are protected, so reflection calls them to raise the events
        // the form handles. The press is at (5, 5), and the move and release at (15, 5).
        typeof(Control).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
          .Invoke(view, new object[] {new MouseEventArgs(MouseButtons.Left, 1, handler == "OnMouseDown" ? 5 : 15, 5, 0)});
      }
      // From image pixel (0, 0), red, to (1, 0), green: the flat profile under the profile.
      Bitmap bitmap = View(form);
      // The flat profile starts at the view's width 20 plus 48, on row 248, one column per sample.
      Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bitmap.GetPixel(20 + 48, 248).ToArgb());
      Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bitmap.GetPixel(20 + 48 + 1, 248).ToArgb());
    }
  }

  [Fact]
  public void PropertiesDialogSetsThePixelSizeAndTheViewShowsAScaleBar()
  {
    using (formImageViewer form = new formImageViewer(new string[] {WriteConfiguration("sizes.xml", "")}))
    {
      // Before any pixel size is set, (9, 8) shows the red pixel (0, 0), where the bar will later
      // lie.
      Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), View(form).GetPixel(9, 8).ToArgb());
      OnDialog(dialog => {
        dialog.Controls.Find("textPixelSize0", true)[0].Text = "100";
        ((Button)dialog.Controls.Find("cmdOK", true)[0]).PerformClick();
      });
      // Image > Properties...: 100 nm at zoom 10 gives a 50 nm bar, 5 pixels wide, 8 in from the
      // right and 16 up from the bottom.
      Menu(form, 2, 0).PerformClick();
      // OK makes the form re-render, and the bar now covers this point.
      Assert.Equal(Color.White.ToArgb(), View(form).GetPixel(9, 8).ToArgb());
    }
  }

  [Fact]
  public void PropertiesDialogOkReadsBackTheNumbersOnly()
  {
    ImageProperties properties = new ImageProperties();
    properties.m_dimname = new string[] {"x", "y"};
    properties.m_pixelsize = new double[] {80.0, 80.0};
    properties.m_zoom = 1.0;
    using (formImageProperties dialog = new formImageProperties(properties))
    {
      // Show rather than ShowDialog lets the test go on; OK's PerformClick reads the text boxes.
      dialog.Show();
      dialog.Controls.Find("textPixelSize0", true)[0].Text = "160";
      dialog.Controls.Find("textPixelSize1", true)[0].Text = "abc";
      ((Button)dialog.Controls.Find("cmdOK", true)[0]).PerformClick();
    }
    // "abc" is not read as a number, so the second size stays 80.
    Assert.Equal(new double[] {160.0, 80.0}, properties.m_pixelsize);
    // Here the expected zooms equal each size over the smaller one, 160/80 and 80/80, at m_zoom 1.
    Assert.Equal(new double[] {2.0, 1.0}, properties.GetPixelZooms());
  }

  [Fact]
  public void AddRecentPutsTheNewestFirstOnceAndKeepsMaxItems()
  {
    foreach (string item in new string[] {"a", "b", "c", "a", "d"})
    {
      // After a, b and c the list is c, b, a. Adding a again moves it to the front: a, c, b.
      // Adding d pushes b out at the limit of 3, leaving d, a, c.
      Module1.AddRecent("recent", item, 3);
    }
    Microsoft.Win32.RegistryKey registry = Module1.GetRegistry("recent");
    Assert.Equal(new object[] {"d", "a", "c"}, new object[] {registry.GetValue("0"), registry.GetValue("1"), registry.GetValue("2")});
    Assert.Equal(3, registry.GetValueNames().Length);
    // This test never writes the "configurations" list.
    Assert.Null(Recent(0));
  }

  [Fact]
  public unsafe void WavelengthToRgbFollowsTheSpectrum()
  {
    double r = 0.0, g = 0.0, b = 0.0;
    Module1.WavelengthToRGB(700.0, &r, &g, &b);
    // 700 nm gives pure red.
    Assert.Equal(new double[] {1.0, 0.0, 0.0}, new double[] {r, g, b});
    // 461 nm: blue with some green; 400 nm: violet, dimmed to 0.65 toward the visible limit.
    Module1.WavelengthToRGB(461.0, &r, &g, &b);
    Assert.Equal(0.42/0.6515, g, 9);
    Assert.Equal(1.0/0.4688, b, 9);
    Module1.WavelengthToRGB(400.0, &r, &g, &b);
    Assert.Equal(40.0/60.0*0.65, r, 9);
    Assert.Equal(0.65/0.4688, b, 9);
  }

  [Fact]
  public void GetSITextUsesPrefixesAndDropsZeroFractions()
  {
    Assert.Equal("2.5 u", Module1.GetSIText(2.5e-6, 1));
    Assert.Equal("2 u", Module1.GetSIText(2e-6, 1));
    // 5e-8 is written as 50 n rather than a fraction of u, so the chosen prefix keeps the number
    // at 1 or above.
    Assert.Equal("50 n", Module1.GetSIText(5e-8, 1));
    Assert.Equal("1.5 k", Module1.GetSIText(1500.0, 1));
  }

  [Fact]
  public void ScaleBarHasARoundLength()
  {
    ImageProperties properties = new ImageProperties();
    properties.m_pixelsize = new double[] {80.0, 80.0};
    properties.m_zoom = 1.0;
    using (Bitmap bitmap = new Bitmap(800, 100))
    {
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        graphics.Clear(Color.Black);
        Module1.DrawScaleBar(graphics, properties);
      }
      // A quarter of the width, 200 pixels, is 16 um; the round length below it is 10 um, 125
      // pixels, ending 8 pixels from the right edge.
      Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(667, 88).ToArgb());
      Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(791, 88).ToArgb());
      Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(665, 88).ToArgb());
      Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(793, 88).ToArgb());
    }
  }
}
