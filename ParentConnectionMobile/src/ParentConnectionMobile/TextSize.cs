/*
 * Estimates the heights of list cells by walking a view tree and measuring label text through the
 * platform ITextSize service. Cell height is the measured layout height plus padding, raised to a
 * minimum. Labels are measured by the service, stack layouts add up their children's sizes with
 * spacing and padding, and other views report their current or requested size. Without a
 * registered service every text measurement is zero, and SetCellHeight leaves the cell untouched.
 * One TextSizeState instance is handed to every measurement this instance makes.
 */
using System;
using Xamarin.Forms;

using Galmeza.WebParsing;

namespace ParentConnectionMobile
{
  public class TextSizeState
  {
    /// <summary>
    /// Object slot the platform service receives on each measurement; this code never reads it.
    /// </summary>
    public object CurrentState;
  }

  public class TextSize
  {
    #region Constants

    /// <summary>
    /// Used as the bound for whichever dimension a label measurement does not constrain.
    /// </summary>
    public const float DefaultSize = 1000;
    public const double DefaultPadding = 5.0;
    public const double DefaultMinimumHeight = 40.0;
    public const bool DefaultForceFullWidth = true;

    #endregion

    #region Private Members

    private ITextSize p_interface;
    private TextSizeState p_state;
    private bool p_supported;

    #endregion

    #region Public Properties

    public bool Supported
    {
      get { return p_supported; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Supported is fixed here by whether an ITextSize is registered at construction.
    /// </summary>
    public TextSize()
    {
      p_interface = DependencyService.Get<ITextSize>();
      if (p_interface != null)
      {
        p_supported = true;
      }
      else
      {
        p_supported = false;
      }
      p_state = new  TextSizeState();
    }

    #endregion

    #region Cell Size Methods

    public ViewCell GetLayoutCell(View cellLayout, double width)
    {
      ViewCell cell = new ViewCell();
      cell.View = cellLayout;
      SetCellHeight(cell, cellLayout, width);
      return cell;
    }

    public ViewCell GetLayoutCell(View cellLayout, double width, double padding, double minimumHeight, bool forceFullWidth)
    {
      ViewCell cell = new ViewCell();
      cell.View = cellLayout;
      SetCellHeight(cell, cellLayout, width, padding, minimumHeight, forceFullWidth);
      return cell;
    }

    public void SetCellHeight(ViewCell cell, View cellLayout, double width)
    {
      this.SetCellHeight(cell, cellLayout, width, DefaultPadding, DefaultMinimumHeight, DefaultForceFullWidth);
    }

    public void SetCellHeight(ViewCell cell, View cellLayout, double width, double padding, double minimumHeight, bool forceFullWidth)
    {
      if (p_supported)
      {
        // The height is only written when supported, so an unsupported platform keeps whatever
        // height the cell already had.
        cell.Height = GetCellHeight(cell, cellLayout, width, padding, minimumHeight, forceFullWidth);
      }
    }

    public double GetCellHeight(ViewCell cell, View cellLayout, double width)
    {
      return this.GetCellHeight(cell, cellLayout, width, DefaultPadding, DefaultMinimumHeight, DefaultForceFullWidth);
    }

    public double GetCellHeight(ViewCell cell, View cellLayout, double width, double padding, double minimumHeight, bool forceFullWidth)
    {
      // Example: a layout height of 30 with padding 5 gives 35, which is raised to the minimum of
      // 40; a layout height of 60 gives 65.
      return Math.Max(GetLayoutHeight(cellLayout, Convert.ToSingle(width), forceFullWidth) + padding, minimumHeight);
    }

    public double GetLayoutHeight(View layout, double constrainToWidth, bool forceFullWidth)
    {
      return GetViewSize(layout, constrainToWidth, forceFullWidth).Height;
    }

    private Size GetViewSize(View view, double constrainToWidth, bool forceFullWidth)
    {
      if (view is Label)
      {
        return GetTextSize((Label)view, constrainToWidth);
      }
      else if (view is StackLayout)
      {
        return GetStackLayoutSize((StackLayout)view, constrainToWidth, forceFullWidth);
      }
      else
      {
        // Views other than labels and stack layouts are not measured. Each dimension falls back
        // from the current size to the requested size and then to the minimum request whenever the
        // earlier value is zero.
        double width = view.Width;
        if (width == 0)
        {
          width = view.WidthRequest;
        }
        if (width == 0)
        {
          width = view.MinimumWidthRequest;
        }
        double height = view.Height;
        if (height == 0)
        {
          height = view.HeightRequest;
        }
        if (height == 0)
        {
          height = view.MinimumHeightRequest;
        }
        return new Size(width, height);
      }
    }

    /// <summary>
    /// Vertical stacks sum child heights plus the spacing between children, and take the widest
    /// child plus horizontal padding; horizontal stacks do the reverse. In a horizontal stack,
    /// children that are stack layouts with expanding horizontal options are measured in a second
    /// pass. That pass uses the width left over after all the other children.
    /// </summary>
    private Size GetStackLayoutSize(StackLayout layout, double constrainToWidth, bool forceFullWidth)
    {
      double width = 0;
      double height = 0;
      double horizontalPadding = 0;
      double verticalPadding = 0;
      bool spacing;

      switch (layout.Orientation)
      {
        case StackOrientation.Vertical:
          // The starting height is the top and bottom padding, and spacing is added only before
          // the second and later children.
          height = Convert.ToSingle(layout.Padding.VerticalThickness);
          horizontalPadding = Convert.ToSingle(layout.Padding.HorizontalThickness);
          spacing = false;
          foreach (View view in layout.Children)
          {
            if (spacing)
            {
              height += Convert.ToSingle(layout.Spacing);
            }
            Size size = GetViewSize(view, constrainToWidth, forceFullWidth);
            height += size.Height;
            width = Math.Max(width, size.Width + horizontalPadding);
            spacing = true;
          }
          break;
        case StackOrientation.Horizontal:
          width = Convert.ToSingle(layout.Padding.HorizontalThickness);
          verticalPadding = Convert.ToSingle(layout.Padding.VerticalThickness);
          spacing = false;
          foreach (View view in layout.Children)
          {
            if (spacing)
            {
              width += Convert.ToSingle(layout.Spacing);
            }
            Size size = new Size(0, 0);
            if (view is StackLayout)
            {
              StackLayout stackLayout = (StackLayout)view;
              // An expanding stack layout counts as zero width here and is sized in the next pass.
              if (!stackLayout.HorizontalOptions.Expands)
              {
                size = GetStackLayoutSize(stackLayout, constrainToWidth, forceFullWidth);
              }
            }
            else
            {
              size = GetViewSize(view, constrainToWidth, forceFullWidth);
            }
            width += size.Width;
            height = Math.Max(height, size.Height + verticalPadding);
            spacing = true;
          }
          foreach (View view in layout.Children)
          {
            if (view is StackLayout)
            {
              StackLayout stackLayout = (StackLayout)view;
              if (stackLayout.HorizontalOptions.Expands)
              {
                if (spacing)
                {
                  width += Convert.ToSingle(layout.Spacing);
                }
                // Example: with a constraint of 320 and 200 already used, the expanding stack gets
                // 120 to lay out in.
                double stackLayoutWidth = constrainToWidth - width;
                Size size = GetStackLayoutSize(stackLayout, stackLayoutWidth, forceFullWidth);
                // With forceFullWidth the child stack layout is changed in place: it stops
                // expanding and requests exactly the leftover width.
                if (forceFullWidth)
                {
                  stackLayout.HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false);
                  stackLayout.WidthRequest = stackLayoutWidth;
                }
                width += size.Width;
                height = Math.Max(height, size.Height + verticalPadding);
                spacing = true;
              }
            }
          }
          break;
      }

      return new Size(width, height);
    }

    #endregion

    #region Label Size Methods

    public double GetTextWidth(Label label)
    {
      return this.GetTextWidth(label, DefaultSize);
    }

    public double GetTextWidth(Label label, double height)
    {
      return GetTextSize(label, new Size(DefaultSize, height)).Width;
    }

    public double GetTextHeight(Label label, double width)
    {
      return GetTextSize(label, new Size(width, TextSize.DefaultSize)).Height;
    }

    public Size GetTextSize(Label label, double width)
    {
      return GetTextSize(label, new Size(width, TextSize.DefaultSize));
    }

    public Size GetTextSize(Label label, Size constrainedToSize)
    {
      // Text and line break mode come from the label, and the font comes from FontStyle.GetFont
      // for that label.
      return GetTextSize(label.Text, FontStyle.GetFont(label), constrainedToSize, label.LineBreakMode);
    }

    /// <summary>
    /// Returns a zero size when unsupported, when the text is null or empty, or when the service
    /// throws, so an empty label takes no space.
    /// </summary>
    public Size GetTextSize(string text, Font font, Size constrainedToSize, LineBreakMode lineBreakMode)
    {
      if (p_supported)
      {
        if (!String.IsNullOrEmpty(text))
        {
          try
          {
            return p_interface.GetTextSize(text, font, constrainedToSize, lineBreakMode, p_state);
          }
          catch
          {
            return new Size(0, 0);
          }
        }
        else
        {
          return new Size(0, 0);
        }
      }
      else
      {
        return new Size(0, 0);
      }
    }

    #endregion
  }
}
