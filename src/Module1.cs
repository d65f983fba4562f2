/*
 * Starts the image viewer and holds the shared helpers it uses. GetRegistry opens or creates keys
 * under the machine-wide Software key. AddRecent builds a most-recent list in numbered registry
 * values on top of GetRegistry. GetXMLSetting reads single-valued XML settings with a fallback.
 * GetSIText formats a number with an SI prefix, and DrawScaleBar uses it to label a bar sized from
 * the image's pixel size and zoom. WavelengthToRGB turns a wavelength in nanometres into colour
 * components.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;
using ImageViewer;

internal class Module1
{
	[STAThread]
	internal static int Main(string[] args)
	{
		// Visual styles and text rendering must be set before any window is created, so these
		// calls come before Run. Run blocks until the main form closes.
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new formImageViewer(args));
		return 0;
	}

	internal static RegistryKey GetRegistry(string subdir)
	{
		// Opens the keys writable so that missing keys can be created. The caller owns the
		// returned key and must close it; the parent keys are closed here.
		RegistryKey software = Registry.LocalMachine.OpenSubKey("Software", true);
		RegistryKey ndview = software.OpenSubKey("ndView", true);
		if (ndview == null)
		{
			ndview = software.CreateSubKey("ndView");
		}
		software.Close();
		if (subdir != null)
		{
			RegistryKey subkey = ndview.OpenSubKey(subdir, true);
			if (subkey == null)
			{
				subkey = ndview.CreateSubKey(subdir);
			}
			ndview.Close();
			return subkey;
		}
		return ndview;
	}

	internal static void AddRecent(string subdir, string item, int maxitems)
	{
		RegistryKey registry = GetRegistry(subdir);
		string[] valueNames = registry.GetValueNames();
		// Takes a snapshot of the old values before anything is overwritten. Entries are read by
		// their slot names "0", "1" and so on, and at most maxitems are read.
		string[] oldvalues = new string[valueNames.GetLength(0)];
		int i = 0;
		if (0 < valueNames.GetLength(0))
		{
			while (i < maxitems)
			{
				oldvalues[i] = (string)registry.GetValue(string.Format("{0}", i));
				i++;
				if (i >= valueNames.GetLength(0))
				{
					break;
				}
			}
		}
		// The new item always goes to slot "0". Older entries shift down one slot, and any copy
		// equal to item is skipped. For example, slots a, b, c with item b and maxitems 5 become
		// b, a, c.
		registry.SetValue("0", item);
		int old = 0;
		int slot = 1;
		if (0 < oldvalues.GetLength(0))
		{
			while (slot < maxitems)
			{
				if (oldvalues[old] != item)
				{
					registry.SetValue(string.Format("{0}", slot), oldvalues[old]);
					slot++;
				}
				old++;
				if (old >= oldvalues.GetLength(0))
				{
					break;
				}
			}
		}
		registry.Close();
	}

	internal static string GetXMLSetting(XPathNavigator nav, string path, string def)
	{
		XPathNodeIterator xPathNodeIterator = nav.Select(path);
		// No match returns def, one match returns that node's value, and more than one match
		// throws.
		switch (xPathNodeIterator.Count)
		{
		case 0:
			return def;
		case 1:
			xPathNodeIterator.MoveNext();
			return xPathNodeIterator.Current.Value;
		}
		throw new Exception(string.Format("Multiple instances of '{0}' not expected", path));
	}

	internal static float GetXMLSetting(XPathNavigator nav, string path, float def)
	{
		// Formats the default and parses the text back in the invariant culture, so XML numbers
		// use "." as the decimal point. The int overload truncates the parsed double.
		return (float)Convert.ToDouble(GetXMLSetting(nav, path, string.Format(CultureInfo.InvariantCulture, "{0}", def)), CultureInfo.InvariantCulture);
	}

	internal static int GetXMLSetting(XPathNavigator nav, string path, int def)
	{
		return (int)Convert.ToDouble(GetXMLSetting(nav, path, string.Format(CultureInfo.InvariantCulture, "{0}", def)), CultureInfo.InvariantCulture);
	}

	internal static string GetSIText(double val, int precision)
	{
		string text;
		// Picks the prefix by magnitude. For example, 0.0025 is at least 1E-3 but below 1, so it
		// is shown as "2.5 m".
		if (val < 1.0 / Math.Pow(10, 9))
		{
			text = string.Format("{0:F} n", val / (1.0 / Math.Pow(10, 9)));
		}
		else if (val < 1.0 / Math.Pow(10, 6))
		{
			text = string.Format("{0:F" + precision + "} n", val / (1.0 / Math.Pow(10, 9)));
		}
		else if (val < 1.0 / Math.Pow(10, 3))
		{
			text = string.Format("{0:F" + precision + "} u", val / (1.0 / Math.Pow(10, 6)));
		}
		else if (val < Math.Pow(10, 0))
		{
			text = string.Format("{0:F" + precision + "} m", val / (1.0 / Math.Pow(10, 3)));
		}
		else if (val < Math.Pow(10, 3))
		{
			text = string.Format("{0:F" + precision + "} ", val);
		}
		else if (val < Math.Pow(10, 6))
		{
			text = string.Format("{0:F" + precision + "} k", val / Math.Pow(10, 3));
		}
		else if (val < Math.Pow(10, 9))
		{
			text = string.Format("{0:F" + precision + "} M", val / Math.Pow(10, 6));
		}
		else
		{
			text = string.Format("{0:F" + precision + "} G", val / Math.Pow(10, 9));
		}
		// Strips the separator and all-zero decimals before the final space and prefix. For
		// example, 250 nm is 2.5E-7 m, which formats as "250.0 n" and becomes "250 n".
		if (text.Substring(0, text.Length - 2).EndsWith(".".PadRight(precision + 1, '0')))
		{
			text = text.Substring(0, text.Length - 3 - precision) + text.Substring(text.Length - 2);
		}
		return text;
	}

	internal static void DrawScaleBar(Graphics graphics, ImageProperties properties)
	{
		using Brush barbrush = new SolidBrush(Color.White);
		using Font font = new Font("Arial", 8f);
		using Brush textbrush = new SolidBrush(Color.White);
		using StringFormat stringFormat = new StringFormat();
		stringFormat.Alignment = StringAlignment.Far;
		stringFormat.LineAlignment = StringAlignment.Center;
		double[] pixelZooms = properties.GetPixelZooms();
		double nmperpixel = 0.0;
		int axis = 0;
		if (0 != pixelZooms.GetLength(0))
		{
			// Uses the first axis whose pixel size divided by its zoom is non-zero. It is in nanometres
			// per screen pixel, because the label divides by 1E+09 to get metres.
			while (nmperpixel == 0.0)
			{
				nmperpixel = properties.m_pixelsize[axis] / pixelZooms[axis];
				axis++;
				if (axis == pixelZooms.GetLength(0))
				{
					break;
				}
			}
			if (nmperpixel > 0.0)
			{
				float maxwidth;
				// The maximum bar width is the smaller of a quarter of the visible width and 200
				// pixels.
				if (graphics.VisibleClipBounds.Width * 0.25 < 200.0)
				{
					maxwidth = (float)(graphics.VisibleClipBounds.Width * 0.25);
				}
				else
				{
					maxwidth = 200f;
				}
				double target;
				// Aims for a bar about a quarter of the view width, at most 200 pixels. The target
				// length is never below 50 nm.
				if (maxwidth * nmperpixel > 50.0)
				{
					target = maxwidth * nmperpixel;
				}
				else
				{
					target = 50.0;
				}
				// Steps the candidate through 1, 2.5, 5, 10, 25, 50, 100 and so on, using x2.5
				// when step is a multiple of 3 and x2 otherwise. It keeps the largest value that
				// does not exceed target. The loop is capped at 100 steps.
				double length = 1.0;
				// Example: a target of 300 nm walks 2.5, 5, 10, 25, 50, 100, 250, then stops
				// because 500 exceeds the target.
				for (int step = 0; step < 100; step++)
				{
					double next = ((step % 3 == 0) ? 2.5 : 2.0) * length;
					if (next > target)
					{
						break;
					}
					length = next;
				}
				// The bar width in screen pixels is the chosen length divided by nm per pixel,
				// truncated to an integer.
				float width = (int)(length / nmperpixel);
				// Draws the bar 8 px in from the right edge and 16 px up from the bottom, 8 px
				// tall. The label is right-aligned 5 px to the left of the bar and centred on its
				// height.
				RectangleF rectangleF = new RectangleF(graphics.VisibleClipBounds.Width - width - 8f, graphics.VisibleClipBounds.Height - 16f, width, 8f);
				graphics.FillRectangle(barbrush, rectangleF);
				PointF pointF = new PointF(graphics.VisibleClipBounds.Width - width - 8f - 5f, graphics.VisibleClipBounds.Height - 16f + 4f);
				graphics.DrawString(GetSIText(length / 1E+09, 1) + "m", font, textbrush, pointF, stringFormat);
			}
		}
	}

	internal unsafe static void WavelengthToRGB(double wl, double* r, double* g, double* b)
	{
		// Piecewise linear ramps over 380 to 780 nm. At a shared endpoint the earlier branch wins,
		// and both branches give the same value there.
		if (wl >= 380.0 && wl <= 440.0)
		{
			*r = (wl - 440.0) * -1.0 / 60.0;
			*g = 0.0;
			*b = 1.0;
		}
		else if (wl >= 440.0 && wl <= 490.0)
		{
			*r = 0.0;
			*g = (wl - 440.0) / 50.0;
			*b = 1.0;
		}
		else if (wl >= 490.0 && wl <= 510.0)
		{
			*r = 0.0;
			*g = 1.0;
			*b = (wl - 510.0) * -1.0 / 20.0;
		}
		else if (wl >= 510.0 && wl <= 580.0)
		{
			*r = (wl - 510.0) / 70.0;
			*g = 1.0;
			*b = 0.0;
		}
		else if (wl >= 580.0 && wl <= 645.0)
		{
			*r = 1.0;
			*g = (wl - 645.0) * -1.0 / 65.0;
			*b = 0.0;
		}
		else if (wl >= 645.0 && wl <= 780.0)
		{
			*r = 1.0;
			*g = 0.0;
			*b = 0.0;
		}
		double factor;
		// Dims the ends of the range: the factor rises from 0.3 at 380 nm to 1 at 420 nm and falls
		// from 1 at 700 nm to 0.3 at 780 nm. For example, 400 nm gives a factor of 0.65, so r goes
		// from 0.667 to 0.433.
		if (wl > 700.0)
		{
			factor = (780.0 - wl) * 0.7 / 80.0 + 0.3;
		}
		else if (wl < 420.0)
		{
			factor = (wl - 380.0) * 0.7 / 40.0 + 0.3;
		}
		else
		{
			factor = 1.0;
		}
		*r *= factor;
		*g *= factor;
		*b *= factor;
		*g /= 0.6515;
		*b /= 0.4688;
	}
}
