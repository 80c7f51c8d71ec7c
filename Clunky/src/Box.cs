/*
 * An axis-aligned 3D box stored as two opposite corners that need not be ordered. Min, Max and the
 * Span properties take the per-axis minimum, maximum and absolute difference, so every query works
 * whichever corner holds the smaller value. FixOrder moves the minimum into corner0 and the
 * maximum into corner1, and ExpandToContain and ExpandBy call it before editing corners directly.
 * One text pattern of six numbers both formats a Box in ToString and reads one back in TryParse.
 */
using System;
using Microsoft.Xna.Framework;

namespace Clunky
{
  public class Box
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Members

    public Vector3 corner0, corner1;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Properties

    public static Box Zero
    {
      // Each access builds a new Box, so callers can change the corners of the result without
      // affecting later uses of Zero.
      get { return new Box(Vector3.Zero, Vector3.Zero); }
    }

    public static Box UnitCube
    {
      get { return new Box(Vector3.Zero, new Vector3(1,1,1)); }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Methods

    public Box(Vector3 c0, Vector3 c1)
    {
      corner0 = c0;
      corner1 = c1;
    }

    public float MinX
    {
      get { return Math.Min(corner0.X, corner1.X); }
    }

    public float MinY
    {
      get { return Math.Min(corner0.Y, corner1.Y); }
    }

    public float MinZ
    {
      get { return Math.Min(corner0.Z, corner1.Z); }
    }

    public Vector3 Min
    {
      get { return new Vector3(MinX, MinY, MinZ); }
    }

    public Vector3 Max
    {
      get { return new Vector3(MaxX, MaxY, MaxZ); }
    }

    public float MaxX
    {
      get { return Math.Max(corner0.X, corner1.X); }
    }

    public float MaxY
    {
      get { return Math.Max(corner0.Y, corner1.Y); }
    }

    public float MaxZ
    {
      get { return Math.Max(corner0.Z, corner1.Z); }
    }

    public float SpanX
    {
      get { return Math.Abs(corner1.X - corner0.X); }
    }

    public float SpanY
    {
      get { return Math.Abs(corner1.Y - corner0.Y); }
    }

    public float SpanZ
    {
      get { return Math.Abs(corner1.Z - corner0.Z); }
    }

    public Vector3 Center
    {
      // The midpoint does not depend on corner order, e.g. (0,0,0) and (2,4,6) give (1,2,3).
      get { return (corner0 + corner1) * 0.5f; }
    }

    public void Offset(Vector3 displacement)
    {
      corner0 += displacement;
      corner1 += displacement;
    }

    public void FixOrder()
    {
      // Both values are read into locals before either corner is written; assigning corner0 first
      // would make Max read the new corner0, so X corners 3 and 1 would end as 1 and 1 instead of
      // 1 and 3.
      Vector3 newmin = Min;
      Vector3 newmax = Max;
      corner0 = newmin;
      corner1 = newmax;
    }

    public void FlipX()
    {
      // Swaps one axis between the corners: Min, Max, Span and Center stay the same, and only
      // which corner holds each end changes.
      float swap = corner0.X;
      corner0.X = corner1.X;
      corner1.X = swap;
    }

    public void FlipY()
    {
      float swap = corner0.Y;
      corner0.Y = corner1.Y;
      corner1.Y = swap;
    }

    public void FlipZ()
    {
      float swap = corner0.Z;
      corner0.Z = corner1.Z;
      corner1.Z = swap;
    }

    /// <summary>
    ///   Initializes a Box to be located at the given point.
    ///   Components of this vector can be negative.
    /// </summary>
    public static Box FromPoint(Vector3 point)
    {
      return new Box(point, point);
    }

    public static Box FromXz(FloatRectangle rect, float z0, float z1)
    {
      // X and Y come from the rectangle's corners and Z from z0 and z1, kept in the given order
      // with no sorting.
      Box b = Zero;
      b.corner0.X = rect.corner0.X;
      b.corner0.Y = rect.corner0.Y;
      b.corner0.Z = z0;
      b.corner1.X = rect.corner1.X;
      b.corner1.Y = rect.corner1.Y;
      b.corner1.Z = z1;
      return b;
    }

    public FloatRectangle ToXY()
    {
      FloatRectangle rect = FloatRectangle.Zero;
      rect.corner0.X = corner0.X;
      rect.corner0.Y = corner0.Y;
      rect.corner1.X = corner1.X;
      rect.corner1.Y = corner1.Y;
      return rect;
    }

    public void ExpandToContain(Vector3 point)
    {
      // Ordering first lets the Min calls target corner0 and the Max calls corner1, e.g. box
      // (0,0,0)-(1,1,1) and point (2,-1,0.5) give (0,-1,0)-(2,1,1).
      this.FixOrder();
      corner0.X = Math.Min(point.X, corner0.X);
      corner0.Y = Math.Min(point.Y, corner0.Y);
      corner0.Z = Math.Min(point.Z, corner0.Z);
      corner1.X = Math.Max(point.X, corner1.X);
      corner1.Y = Math.Max(point.Y, corner1.Y);
      corner1.Z = Math.Max(point.Z, corner1.Z);
    }

    public void ExpandToContain(Box b)
    {
      ExpandToContain(b.corner0);
      ExpandToContain(b.corner1);
    }

    public void ExpandBy(float margin)
    {
      // After ordering, corner0 moves down and corner1 up by margin on every axis, so a positive
      // margin grows each span by twice the margin.
      this.FixOrder();
      corner0.X -= margin;
      corner0.Y -= margin;
      corner0.Z -= margin;
      corner1.X += margin;
      corner1.Y += margin;
      corner1.Z += margin;
    }

    public void ContractBy(float margin)
    {
      ExpandBy(-margin);
    }

    public void ScaleFromCenter(float s)
    {
      // Moves the corners so the center sits at the origin, scales them, then moves them back,
      // e.g. (0,0,0)-(2,2,2) with s = 2 becomes (-1,-1,-1)-(3,3,3).
      Vector3 c = Center;
      corner0 -= c;
      corner1 -= c;
      corner0 *= s;
      corner1 *= s;
      corner0 += c;
      corner1 += c;
    }

    public Vector3 GetClamped(Vector3 p)
    {
      // p is a struct copy, so the caller's vector is untouched; each axis is raised to Min and
      // then lowered to Max, e.g. X = 5 in [0,2] becomes 2.
      p.X = Math.Max(p.X, MinX);
      p.X = Math.Min(p.X, MaxX);
      p.Y = Math.Max(p.Y, MinY);
      p.Y = Math.Min(p.Y, MaxY);
      p.Z = Math.Max(p.Z, MinZ);
      p.Z = Math.Min(p.Z, MaxZ);
      return p;
    }

    /// <summary>
    ///   Gets an APatternSequence that can parse text representing a Box
    ///   (e.g. "((1,2,3), (4,5,6))") or create such a string for the Box.
    /// </summary>
    public static StringUtil.APatternSequence GetTextPattern()
    {
      // ToString and TryParse address the six numbers by index 0 to 5, reading 0 to 2 as corner0
      // and 3 to 5 as corner1.
      StringUtil.APatternSequence p = new StringUtil.APatternSequence();
      p.AddSymbol('(');
        p.AddSymbol('(');
        p.AddVarNumber(0f);
        p.AddSymbol(',');
        p.AddVarNumber(0f);
        p.AddSymbol(',');
        p.AddVarNumber(0f);
        p.AddSymbol(')');
        p.AddSymbol(',');
        p.AddSymbol('(');
        p.AddVarNumber(0f);
        p.AddSymbol(',');
        p.AddVarNumber(0f);
        p.AddSymbol(',');
        p.AddVarNumber(0f);
        p.AddSymbol(')');
      p.AddSymbol(')');
      return p;
    }

    public override string ToString()
    {
      StringUtil.APatternSequence p = GetTextPattern();
      p.SetVarNumber(0, corner0.X);
      p.SetVarNumber(1, corner0.Y);
      p.SetVarNumber(2, corner0.Z);
      p.SetVarNumber(3, corner1.X);
      p.SetVarNumber(4, corner1.Y);
      p.SetVarNumber(5, corner1.Z);
      return p.GetString();
    }

    public static bool TryParse(string s, out Box result)
    {
      // result is assigned before parsing, so a failed parse returns false with a zero box at the
      // origin.
      result = Box.Zero;
      StringUtil.APatternSequence p = GetTextPattern();
      if(p.TryParse(s)) {
        result.corner0.X = p.GetVarFloat(0);
        result.corner0.Y = p.GetVarFloat(1);
        result.corner0.Z = p.GetVarFloat(2);
        result.corner1.X = p.GetVarFloat(3);
        result.corner1.Y = p.GetVarFloat(4);
        result.corner1.Z = p.GetVarFloat(5);
        return true;
      }
      return false;
    }
  }
}
