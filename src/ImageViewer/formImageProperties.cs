/*
 * A fixed dialog that lists each axis name read-only beside an editable pixel size, built at run
 * time from the given ImageProperties. The OK button writes the parsed sizes straight back into
 * that same object, and Cancel leaves it untouched. m_pixelsize needs at least as many entries as
 * m_dimname, since one row is made per name.
 */
using System.ComponentModel;
using System.Drawing;

using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class formImageProperties : System.Windows.Forms.Form
  {
    public formImageProperties(ImageProperties l_properties)
    {
      //
      // Erforderlich für die Windows Form-Designerunterstützung
      //
      InitializeComponent();

      properties = l_properties;

      int i, ndim = l_properties.m_dimname.GetLength(0);
      textDimName = new TextBox[ndim];
      textPixelSize = new TextBox[ndim];
      for(i=0;i!=ndim;++i)
      {
        textDimName[i] = new TextBox();
        this.tabPixelSize.Controls.Add(textDimName[i]);
        // Rows stack 32 pixels apart on the pixel size tab, which scrolls when they overflow.
        textDimName[i].Location = new System.Drawing.Point(8, 24 + 32*i);
        textDimName[i].Name = string.Format("textDimName{0}", i);
        textDimName[i].Size = new System.Drawing.Size(24, 20);
        textDimName[i].Text = properties.m_dimname[i];
        // Names are shown only; nothing writes them back.
        textDimName[i].ReadOnly = true;
        textPixelSize[i] = new TextBox();
        this.tabPixelSize.Controls.Add(textPixelSize[i]);
        textPixelSize[i].Location = new System.Drawing.Point(40, 24 + 32*i);
        textPixelSize[i].Name = string.Format("textPixelSize{0}", i);
        textPixelSize[i].Size = new System.Drawing.Size(32, 20);
        textPixelSize[i].Text = string.Format("{0}", properties.m_pixelsize[i]);
      }
    }

    /// <summary>
    /// Die verwendeten Ressourcen bereinigen.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Releases the designer's components only when disposing, and always hands on to the base
      // form, even if that throws.
      try
      {
        if( disposing )
        {
          if (components != null)
          {
            components.Dispose();
          }
        }
      }
      finally
      {
        base.Dispose( disposing );
      }
    }

    #region Vom Windows Form-Designer generierter Code
    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPixelSize = new System.Windows.Forms.TabPage();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.cmdCancel = new System.Windows.Forms.Button();
      this.cmdOK = new System.Windows.Forms.Button();
      this.tabControl1.SuspendLayout();
      this.tabPixelSize.SuspendLayout();
      this.SuspendLayout();
      //
      // tabControl1
      //
      this.tabControl1.Controls.Add(this.tabPixelSize);
      this.tabControl1.Location = new System.Drawing.Point(8, 8);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(312, 200);
      this.tabControl1.TabIndex = 0;
      //
      // tabPixelSize
      //
      this.tabPixelSize.AutoScroll = true;
      this.tabPixelSize.Controls.Add(this.label2);
      this.tabPixelSize.Controls.Add(this.label1);
      this.tabPixelSize.Location = new System.Drawing.Point(4, 22);
      this.tabPixelSize.Name = "tabPixelSize";
      this.tabPixelSize.Padding = new System.Windows.Forms.Padding(3);
      this.tabPixelSize.Size = new System.Drawing.Size(304, 174);
      this.tabPixelSize.TabIndex = 1;
      this.tabPixelSize.Text = "Pixel size";
      this.tabPixelSize.UseVisualStyleBackColor = true;
      //
      // label2
      //
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(40, 8);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(73, 13);
      this.label2.TabIndex = 1;
      this.label2.Text = "Pixel size (nm)";
      //
      // label1
      //
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(4, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(35, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Name";
      //
      // cmdCancel
      //
      this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cmdCancel.Location = new System.Drawing.Point(248, 216);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new System.Drawing.Size(72, 24);
      this.cmdCancel.TabIndex = 1;
      this.cmdCancel.Text = "Cancel";
      this.cmdCancel.UseVisualStyleBackColor = true;
      //
      // cmdOK
      //
      this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.cmdOK.Location = new System.Drawing.Point(168, 216);
      this.cmdOK.Name = "cmdOK";
      this.cmdOK.Size = new System.Drawing.Size(72, 24);
      this.cmdOK.TabIndex = 2;
      this.cmdOK.Text = "OK";
      this.cmdOK.UseVisualStyleBackColor = true;
      this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
      //
      // formImageProperties
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(327, 248);
      this.Controls.Add(this.cmdOK);
      this.Controls.Add(this.cmdCancel);
      this.Controls.Add(this.tabControl1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "formImageProperties";
      this.Text = "Image properties";
      this.tabControl1.ResumeLayout(false);
      this.tabPixelSize.ResumeLayout(false);
      this.tabPixelSize.PerformLayout();
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Writes the pixel sizes back, read in the culture they were written in; a text that is not a
    /// number leaves its axis as it was.
    /// </summary>
    private void cmdOK_Click(object sender, System.EventArgs e)
    {
      // textPixelSize and m_pixelsize share indices, one per row made in the constructor; the
      // dialog then closes through the button's DialogResult.
      for(int i=0;i!=textPixelSize.GetLength(0);++i)
      {
        double size;
        if (double.TryParse(textPixelSize[i].Text, out size))
        {
          properties.m_pixelsize[i] = size;
        }
      }
    }

    /// <summary>
    /// The caller's object, changed in place rather than copied.
    /// </summary>
    private ImageProperties properties;
    private TextBox[] textDimName;
    private TextBox[] textPixelSize;

    private TabControl tabControl1;
    private TabPage tabPixelSize;

    private Button cmdCancel;
    private Button cmdOK;
    private Label label2;
    private Label label1;
    private System.ComponentModel.Container components;
  }
}
