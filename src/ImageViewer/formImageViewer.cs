/*
 * Shows a multi-channel image read from an XML configuration. Each channel's bitmap is averaged to
 * grey into one int[x, y, channel] array. A channel renderer blends that array into colour, and
 * the form draws it zoomed, with a histogram, a line profile and a flat profile in panels to its
 * right. The constructor gives one shared channel list to all four renderers, so Open refills that
 * list in place rather than replacing it. Open reads into locals and commits only on success, then
 * calls UpdateRecent and UpdateView; the mouse handlers keep a line in image pixels and re-sample
 * it through UpdateProfile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.XPath;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class formImageViewer : System.Windows.Forms.Form
  {
    /// <summary>
    /// The main window. args[0], when given, is the configuration to open.
    /// </summary>
    public formImageViewer(string[] args)
    {
      InitializeComponent();

      // Every renderer shares this one list, so the channels of the open configuration go into it.
      m_channels = new List<ImageChannel>();
      // The 2 given to three renderers is the channel dimension of int[x, y, channel]. All four
      // renderers receive the same list object, so they see later changes to it without being
      // rebuilt.
      m_channelrenderer = new ChannelRenderer(2, m_channels);
      m_histogram = new HistogramRenderer(2, m_channels);
      m_profile = new ProfileRenderer(2, m_channels);
      m_flatprofile = new FlatProfileRenderer(m_channels);
      // This fills File's recent entries before anything is opened; Open calls it again after each
      // success.
      UpdateRecent();
      if (args.GetLength(0) > 0)
      {
        // Open runs only after the renderers exist, because it ends in UpdateView, which uses
        // them.
        Open(args[0]);
      }
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
      this.menuOpen = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
      this.menuChannels = new System.Windows.Forms.ToolStripMenuItem();
      this.menuImage = new System.Windows.Forms.ToolStripMenuItem();
      this.menuProperties = new System.Windows.Forms.ToolStripMenuItem();
      this.pictureView = new System.Windows.Forms.PictureBox();
      this.menuStrip1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureView)).BeginInit();
      this.SuspendLayout();
      //
      // menuStrip1
      //
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.menuFile, this.menuChannels, this.menuImage});
      this.menuStrip1.Name = "menuStrip1";
      //
      // menuFile: Open..., the recent configurations, Exit
      //
      this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.menuOpen, this.menuSeparator1, this.menuExit});
      this.menuFile.Name = "menuFile";
      this.menuFile.Text = "&File";
      this.menuOpen.Name = "menuOpen";
      this.menuOpen.Text = "&Open...";
      this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
      this.menuExit.Name = "menuExit";
      this.menuExit.Text = "E&xit";
      this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
      //
      // menuChannels: a checked item per channel
      //
      this.menuChannels.Name = "menuChannels";
      this.menuChannels.Text = "&Channels";
      //
      // menuImage
      //
      this.menuImage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.menuProperties});
      this.menuImage.Name = "menuImage";
      this.menuImage.Text = "&Image";
      this.menuProperties.Name = "menuProperties";
      this.menuProperties.Text = "&Properties...";
      this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
      //
      // pictureView
      //
      this.pictureView.BackColor = System.Drawing.Color.Black;
      this.pictureView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pictureView.Name = "pictureView";
      this.pictureView.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureView_Paint);
      this.pictureView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureView_MouseDown);
      this.pictureView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureView_MouseMove);
      this.pictureView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureView_MouseUp);
      //
      // formImageViewer
      //
      this.ClientSize = new System.Drawing.Size(400, 300);
      this.Controls.Add(this.pictureView);
      this.Controls.Add(this.menuStrip1);
      this.MainMenuStrip = this.menuStrip1;
      this.Name = "formImageViewer";
      this.Text = "Image viewer";
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureView)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    /// <summary>
    /// Opens the configuration at path. On an error it shows the error's text and leaves the view
    /// and the recent list as they were.
    /// </summary>
    private void Open(string path)
    {
      // Everything read goes into these locals first, and the fields change only after the try
      // completes. That is what leaves the view and the recent list untouched when any step
      // throws.
      List<ImageChannel> channels = new List<ImageChannel>();
      List<ToolStripItem> items = new List<ToolStripItem>();
      ImageProperties properties = new ImageProperties();
      int[,,] data = null;
      try
      {
        // The recent list stores this absolute path, and menuRecent_Click later opens it as given;
        // channel files are resolved against its folder.
        path = Path.GetFullPath(path);
        XPathNavigator nav = new XPathDocument(path).CreateNavigator();
        properties.m_dimname = new string[] {"x", "y"};
        // Missing pixel sizes default to 0 and a missing zoom to 1.
        properties.m_pixelsize = new double[] {Module1.GetXMLSetting(nav, "configuration/pixelsize/x", 0f),
          Module1.GetXMLSetting(nav, "configuration/pixelsize/y", 0f)};
        properties.m_zoom = Module1.GetXMLSetting(nav, "configuration/zoom", 1f);

        XPathNodeIterator iterator = nav.Select("configuration/channel");
        while (iterator.MoveNext())
        {
          XPathNavigator channel = iterator.Current;
          string file = Module1.GetXMLSetting(channel, "file", "");
          using (Bitmap bitmap = new Bitmap(Path.Combine(Path.GetDirectoryName(path), file)))
          {
            if (data == null)
            {
              // The first channel's bitmap fixes the array's width and height, with one plane per
              // channel node. A later image larger than the first makes the indexing throw into
              // the catch; a smaller one leaves the rest of its plane at 0.
              data = new int[bitmap.Width, bitmap.Height, iterator.Count];
            }
            for(int x=0;x!=bitmap.Width;++x)
            {
              for(int y=0;y!=bitmap.Height;++y)
              {
                Color color = bitmap.GetPixel(x, y);
                // channels.Count is this channel's plane, because the channel is added only after
                // its pixels are read. Colour is averaged to grey by integer division, so (255, 0,
                // 255) gives 510/3 = 170.
                data[x, y, channels.Count] = (color.R + color.G + color.B)/3;
              }
            }
          }

          // White where no wavelength is given.
          double r = 1.0, g = 1.0, b = 1.0, wavelength = Module1.GetXMLSetting(channel, "wavelength", 0f);
          if (wavelength != 0.0)
          {
            // A given wavelength replaces the white with black, and WavelengthToRGB then writes
            // the components through the pointers.
            r = 0.0;
            g = 0.0;
            b = 0.0;
            unsafe
            {
              Module1.WavelengthToRGB(wavelength, &r, &g, &b);
            }
          }
          // Components can exceed 1 (the tests expect 1/0.4688 for blue at 461 nm), so each is
          // scaled to 255 and capped: 2.13 × 255 = 544 becomes 255.
          channels.Add(new ImageChannel(Module1.GetXMLSetting(channel, "min", 0), Module1.GetXMLSetting(channel, "max", 255),
            Module1.GetXMLSetting(channel, "gamma", 0), (int)Math.Min(r*255.0, 255.0), (int)Math.Min(g*255.0, 255.0),
            (int)Math.Min(b*255.0, 255.0), Module1.GetXMLSetting(channel, "autoscaling", 0) != 0));

          ToolStripMenuItem item = new ToolStripMenuItem(file);
          item.Checked = true;
          item.CheckOnClick = true;
          // The tag links the menu item to its channel for menuChannel_CheckedChanged.
          item.Tag = channels[channels.Count - 1];
          item.CheckedChanged += new System.EventHandler(this.menuChannel_CheckedChanged);
          items.Add(item);
        }
        // The path is recorded, with at most 8 entries kept, only after every channel has loaded.
        Module1.AddRecent("configurations", path, 8);
      }
      catch (Exception e)
      {
        // The form's Text is the caption. Returning here skips the commit below.
        MessageBox.Show(this, e.Message, Text);
        return;
      }

      m_properties = properties;
      m_data = data;
      // Any old line refers to pixels of the previous image, so it is dropped.
      m_line = null;
      // The list is refilled rather than replaced, because the renderers hold the reference given
      // in the constructor.
      m_channels.Clear();
      m_channels.AddRange(channels);
      menuChannels.DropDownItems.Clear();
      menuChannels.DropDownItems.AddRange(items.ToArray());
      UpdateRecent();
      UpdateView();
    }

    /// <summary>
    /// Lists the recent configurations, newest first, between Open... and Exit.
    /// </summary>
    private void UpdateRecent()
    {
      // When no recent entries are listed, File holds Open..., the separator and Exit. Recent
      // entries sit at index 1 onward, so removing index 1 until three items remain drops the old
      // ones.
      while (menuFile.DropDownItems.Count > 3)
      {
        menuFile.DropDownItems.RemoveAt(1);
      }
      Microsoft.Win32.RegistryKey registry = Module1.GetRegistry("configurations");
      string recent;
      // Values are named "0", "1", … and are read until the first missing name. Each is inserted
      // after the ones before it, so value 0 sits just under Open....
      for(int i=0;(recent = (string)registry.GetValue(string.Format("{0}", i))) != null;++i)
      {
        menuFile.DropDownItems.Insert(i + 1, new ToolStripMenuItem(recent, null, new System.EventHandler(this.menuRecent_Click)));
      }
      registry.Close();
    }

    /// <summary>
    /// Renders the image again, scaled by the pixel zooms with the scale bar over it, and the
    /// histogram and profiles with it. The window sizes itself to show them.
    /// </summary>
    private void UpdateView()
    {
      Bitmap image = m_channelrenderer.Render(m_data);
      double[] zooms = m_properties.GetPixelZooms();
      // The view's size is the image's size times each axis's zoom, truncated: a 2 × 2 image at
      // zoom 10 gives 20 × 20.
      m_view = new Bitmap((int)(image.Width*zooms[0]), (int)(image.Height*zooms[1]));
      using (Graphics graphics = Graphics.FromImage(m_view))
      {
        // Nearest-neighbour sampling with a half-pixel offset turns each image pixel into a sharp
        // block starting at a multiple of the zoom. This matches the division in ToImage and the
        // pixel centres used in Paint.
        graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
        graphics.PixelOffsetMode = PixelOffsetMode.Half;
        graphics.DrawImage(image, 0, 0, m_view.Width, m_view.Height);
        // The scale bar is drawn into m_view itself, so Paint shows it with the image.
        Module1.DrawScaleBar(graphics, m_properties);
      }
      // The histogram is recomputed on every update, since the data or the enabled channels may
      // have changed.
      m_histogram.SetData(m_data);
      if (m_line != null)
      {
        UpdateProfile();
      }

      // The panels beside the image: room for the longest profile, the image's diagonal.
      int panelwidth = Math.Max(256, (int)Math.Sqrt(image.Width*image.Width + image.Height*image.Height) + 1);
      // For a 2 × 2 image the diagonal term is 3, so the 256 minimum applies and the width is 20 +
      // 48 + 256 + 16. The height covers the taller of the view and the panels.
      ClientSize = new Size(m_view.Width + m_panelleft + panelwidth + 16, menuStrip1.Height + Math.Max(m_view.Height, m_panelheight));
      pictureView.Invalidate();
    }

    private void UpdateProfile()
    {
      // SetLine samples m_data along the line and returns the samples, which the flat profile
      // takes as they are. This needs m_line to be set.
      m_flatprofile.SetSamples(m_profile.SetLine(m_data, m_line[0], m_line[1]));
      pictureView.Invalidate();
    }

    /// <summary>
    /// The image pixel under a point of the view, held within the image.
    /// </summary>
    private Point ToImage(Point point)
    {
      double[] zooms = m_properties.GetPixelZooms();
      // Division truncates and the result is clamped. At zoom 10 the point (15, 5) is pixel (1,
      // 0), and a point past the image's edge gives its last column or row.
      return new Point(Math.Max(0, Math.Min((int)(point.X/zooms[0]), m_data.GetLength(0) - 1)),
        Math.Max(0, Math.Min((int)(point.Y/zooms[1]), m_data.GetLength(1) - 1)));
    }

    private void pictureView_Paint(object sender, PaintEventArgs e)
    {
      if (m_view != null)
      {
        // Drawn unscaled, because m_view is already at the zoomed size.
        e.Graphics.DrawImageUnscaled(m_view, 0, 0);
        // The histogram's count labels stand right-aligned left of it, in the room m_panelleft
        // leaves.
        int left = m_view.Width + m_panelleft;
        m_histogram.Render(e.Graphics, left, 8);
        if (m_line != null)
        {
          double[] zooms = m_properties.GetPixelZooms();
          // Endpoints go through pixel centres: pixel (1, 0) at zoom 10 is drawn at (15, 5).
          e.Graphics.DrawLine(Pens.Yellow, (float)((m_line[0].X + 0.5)*zooms[0]), (float)((m_line[0].Y + 0.5)*zooms[1]),
            (float)((m_line[1].X + 0.5)*zooms[0]), (float)((m_line[1].Y + 0.5)*zooms[1]));
          // The profile and flat profile appear only while a line exists, at fixed rows under the
          // histogram.
          m_profile.Render(e.Graphics, left, 132);
          m_flatprofile.Render(e.Graphics, left, 248);
        }
      }
    }

    private void pictureView_MouseDown(object sender, MouseEventArgs e)
    {
      // Only a left press inside the view starts a line; any other press still ends a drag in
      // progress.
      m_drawing = e.Button == MouseButtons.Left && m_view != null && e.X < m_view.Width && e.Y < m_view.Height;
      if (m_drawing)
      {
        // The line starts with zero length at the pressed pixel.
        m_line = new Point[] {ToImage(e.Location), ToImage(e.Location)};
        UpdateProfile();
      }
    }

    private void pictureView_MouseMove(object sender, MouseEventArgs e)
    {
      if (m_drawing)
      {
        m_line[1] = ToImage(e.Location);
        UpdateProfile();
      }
    }

    private void pictureView_MouseUp(object sender, MouseEventArgs e)
    {
      // The line stays after release; only a later Open or a new press replaces it.
      m_drawing = false;
    }

    private void menuOpen_Click(object sender, EventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.Filter = "Configurations (*.xml)|*.xml|All files (*.*)|*.*";
      if (dialog.ShowDialog(this) == DialogResult.OK)
      {
        Open(dialog.FileName);
      }
    }

    private void menuRecent_Click(object sender, EventArgs e)
    {
      // A recent item's text is the full path that Open stored through AddRecent.
      Open(((ToolStripItem)sender).Text);
    }

    private void menuExit_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void menuChannel_CheckedChanged(object sender, EventArgs e)
    {
      ToolStripMenuItem item = (ToolStripMenuItem)sender;
      ((ImageChannel)item.Tag).m_enabled = item.Checked;
      UpdateView();
    }

    private void menuProperties_Click(object sender, EventArgs e)
    {
      // m_properties is null until a configuration opens. The dialog edits it in place, and only
      // OK re-renders.
      if (m_properties != null && new formImageProperties(m_properties).ShowDialog(this) == DialogResult.OK)
      {
        UpdateView();
      }
    }

    // Histogram at the top of the panels, profile under it, flat profile under that.
    private const int m_panelleft = 48;
    /// <summary>
    /// This is the height reserved for the three panels, so the window is at least this tall.
    /// </summary>
    private const int m_panelheight = 356;

    private List<ImageChannel> m_channels;
    private ChannelRenderer m_channelrenderer;
    private HistogramRenderer m_histogram;
    private ProfileRenderer m_profile;
    private FlatProfileRenderer m_flatprofile;
    private ImageProperties m_properties;
    /// <summary>
    /// Grey levels indexed [x, y, channel], as built in Open.
    /// </summary>
    private int[,,] m_data;
    private Bitmap m_view;
    /// <summary>
    /// Two endpoints in image pixels, or null when no line has been drawn.
    /// </summary>
    private Point[] m_line;
    /// <summary>
    /// True from a left press inside the view until the mouse is released.
    /// </summary>
    private bool m_drawing;

    private MenuStrip menuStrip1;
    private ToolStripMenuItem menuFile;
    private ToolStripMenuItem menuOpen;
    private ToolStripSeparator menuSeparator1;
    private ToolStripMenuItem menuExit;
    private ToolStripMenuItem menuChannels;
    private ToolStripMenuItem menuImage;
    private ToolStripMenuItem menuProperties;
    private PictureBox pictureView;
  }
}
