/*
 * Holds each axis's name and pixel size plus a base zoom, and turns them into a zoom per axis.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageViewer
{
  public class ImageProperties
  {
    /// <summary>
    /// Scales by the smallest positive size: sizes 2 and 4 with zoom 1 give 1 and 2, and a size of
    /// 0 takes m_zoom.
    /// </summary>
    public double[] GetPixelZooms()
    {
      int i,ndim = m_pixelsize.GetLength(0);
      double pmin = 999999999.0;
      for(i=0;i!=ndim;++i) {
        if ( (m_pixelsize[i] > 0.0) && (m_pixelsize[i] < pmin) ) {
          pmin = m_pixelsize[i];
        }
      }

      double[] zoom = new double[ndim];
      for(i=0;i!=ndim;++i) {
        if (m_pixelsize[i] == 0.0) {
          zoom[i] = m_zoom;
        } else {
          zoom[i] = m_pixelsize[i]/pmin*m_zoom;
        }
      }

      return zoom;
    }
    public string[] m_dimname;
    public double[] m_pixelsize;
    public double m_zoom;
  }
}
