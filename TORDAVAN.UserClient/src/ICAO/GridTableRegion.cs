/*
 * Decides whether a grid point belongs to a region and, through SetPart, narrows that decision to
 * one part of it: the side above or below the center, a band along an axis, a cross, a border or
 * the whole. Subclasses supply the shape test in m_Inside and may build a border in MakeBorder.
 * Inside then filters that result by RegionPart, using the center and the offsets that SetPart
 * derives from the grid steps.
 */
using System;
using System.Drawing;
using TORDAVAN.UserClient.Datatypes;
using Part = TORDAVAN.UserClient.Datatypes.FocusedPart.Part;

namespace TORDAVAN.UserClient.ICAO
{
  public class GridTableRegion
  {
    #region Attributes
    public float RegionCenterX;
    public float RegionCenterY;

    public float RegionOffsetX;
    public float RegionOffsetY;
    public Datatypes.FocusedPart.Part RegionPart;

    protected float regionOffset;
    #endregion

    public GridTableRegion(float centerX = 0, float centerY = 0, float offsetX = 0, float offsetY = 0)
    {
      RegionCenterX = centerX;
      RegionCenterY = centerY;

      RegionOffsetX = offsetX;
      RegionOffsetY = offsetY;
    }

    public virtual void MakeBorder()
    {
    }

    public virtual void CloseRegion(float eps)
    {
    }

    public bool Inside(float x, float y)
    {
      // The base m_Inside always returns false, so only a subclass shape can let a point in. The
      // part filter below can only turn true into false. BothAxis rejects a point only when it
      // lies outside both bands, which leaves a cross.
      bool upper = m_Inside(x, y);
      switch (RegionPart)
      {
        case Part.AboveCenter:
          if (y < RegionCenterY + RegionOffsetY)
          {
            upper = false;
          }
          break;
        case Part.BelowCenter:
          if (y > RegionCenterY - RegionOffsetY)
          {
            upper = false;
          }
          break;
        case Part.HorizontalAxis:
          if (Math.Abs(RegionCenterY - y) > RegionOffsetY) upper = false;
          break;
        case Part.VerticalAxis:
          if (Math.Abs(RegionCenterX - x) > RegionOffsetX) upper = false;
          break;
        case Part.BothAxis:
          if (Math.Abs(RegionCenterX - x) > RegionOffsetX &&
              Math.Abs(RegionCenterY - y) > RegionOffsetY) upper = false;
          break;
      }

      return upper;
    }

    protected virtual bool m_Inside(float x, float y)
    {
      return false;
    }

    public void SetPart(float stepX, float stepY, VELNENEX.Core.ObjectID part)
    {
      RegionPart = FocusedPart.GetPart(part);

      float stepx = stepX;
      float stepy = stepY;
      // This is the geometric mean of the two steps, halved. Steps 0.5 and 0.2 give sqrt(0.1)/2,
      // about 0.158.
      regionOffset = (float)Math.Sqrt(Math.Abs(stepy * stepx)) / 2;

      switch (RegionPart)
      {
        case Part.AboveCenter:
        case Part.BelowCenter:
          RegionOffsetY = Math.Abs(stepy) / 2;
          break;
        case Part.Border:
          RegionOffsetX = Math.Abs(stepx) * 0.999999f;
          RegionOffsetY = Math.Abs(stepy) * 0.999999f;
          break;
        case Part.HorizontalAxis:
          RegionOffsetY = Math.Abs(stepy) / 2;
          break;
        case Part.VerticalAxis:
          RegionOffsetX = Math.Abs(stepx) / 2;
          break;
        case Part.BothAxis:
          RegionOffsetX = Math.Abs(stepx) / 2;
          RegionOffsetY = Math.Abs(stepy) / 2;
          break;
        case Part.Full:
          break;
        default:
          RegionPart = Part.Full;
          break;
      }

      // This check runs after the switch, so very small steps override even Border and MakeBorder
      // is skipped. Steps of 0.001 by 0.001 give 0.0005, which forces Full.
      if (regionOffset < 0.001) RegionPart = Part.Full;

      if (RegionPart == Part.Border)
        MakeBorder();
    }

    public virtual PointF[] GetOuterPolygon()
    {
      return null;
    }
  }
}
