// Stand-in for the FontAwesome.WPF package: only the icons and members that the wizard's pages
// use, each icon drawn from its own simple geometry in the control's Foreground.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        ExclamationCircle,
        Spinner
    }

    /// <summary>
    /// Draws the glyph of Icon, scaled to the control's size, in its Foreground brush.
    /// </summary>
    public class ImageAwesome : Control
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.ExclamationCircle, FrameworkPropertyMetadataOptions.AffectsRender));

        static ImageAwesome()
        {
            ForegroundProperty.OverrideMetadata(typeof(ImageAwesome), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush,
                FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        bool m_Spin = false;

        /// <summary>
        /// True turns the glyph continuously about its centre, once a second; false stops it upright.
        /// </summary>
        public bool Spin
        {
            get { return m_Spin; }
            set
            {
                m_Spin = value;
                if (m_Spin)
                {
                    RotateTransform rotation = new RotateTransform();
                    RenderTransformOrigin = new Point(0.5, 0.5);
                    RenderTransform = rotation;
                    rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
                }
                else
                {
                    RenderTransform = Transform.Identity;
                }
            }
        }

        /// <summary>
        /// The glyph on a 16 by 16 grid; the even-odd rule cuts the inner shapes out of the outer ones.
        /// </summary>
        static Geometry CreateGlyph(FontAwesomeIcon icon)
        {
            GeometryGroup glyph = new GeometryGroup() { FillRule = FillRule.EvenOdd };
            switch (icon)
            {
                case FontAwesomeIcon.ExclamationCircle:
                    glyph.Children.Add(new EllipseGeometry(new Point(8, 8), 8, 8));
                    glyph.Children.Add(new RectangleGeometry(new Rect(7, 3, 2, 6.5)));
                    glyph.Children.Add(new EllipseGeometry(new Point(8, 12), 1.25, 1.25));
                    break;
                case FontAwesomeIcon.Spinner:
                    // Eight dots on a ring, shrinking round the circle so that the turn can be seen.
                    for (int dot = 0; dot < 8; dot++)
                    {
                        double angle = dot * Math.PI / 4;
                        glyph.Children.Add(new EllipseGeometry(new Point(8 + 6 * Math.Sin(angle), 8 - 6 * Math.Cos(angle)), 1.9 - dot * 0.15, 1.9 - dot * 0.15));
                    }
                    break;
            }
            return glyph;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.PushTransform(new ScaleTransform(ActualWidth / 16, ActualHeight / 16));
            drawingContext.DrawGeometry(Foreground, null, CreateGlyph(Icon));
            drawingContext.Pop();
        }
    }
}
