/*
 * Hosts one screen at a time inside ActivePane and sizes the window when it is built, either from
 * four GALNOLIN environment variables or from the working area of the screen holding the window.
 * The constructor registers the window as App.CurrentWindow and then shows a WelcomeWindow; later
 * screens replace it through SetScreen. Dragging with the left mouse button moves the window, and
 * the exit button hands control to App.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Drawing;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The control now shown in ActivePane, kept so that SetScreen can remove it; null until
        /// the first screen is set.
        /// </summary>
        UserControl m_CurrentScreen = null;

        public MainWindow()
        {
            // Must run first so that ActivePane exists before SetScreen adds to it.
            InitializeComponent();
            //Do our window sizing properly
            System.Drawing.Rectangle screen = GetGALNOLINScreen();
            Left = screen.X;
            Top = screen.Y;
            Width = screen.Width;
            Height = screen.Height;

            //Link this window element to the application
            App.CurrentWindow = this;

            //Set the default screen
            SetScreen(new WelcomeWindow());
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        /// <summary>
        /// set the active screen to something else
        /// </summary>
        /// <param name="nextScreen">the user control to set as the active screen</param>
        /// <returns>void</returns>
        public void SetScreen(UserControl nextScreen)
        {
            // The null check covers the first call from the constructor, when nothing is shown
            // yet; without the removal, screens would pile up in the pane.
            if (m_CurrentScreen != null)
                ActivePane.Children.Remove(m_CurrentScreen);
            m_CurrentScreen = nextScreen;
            ActivePane.Children.Add(nextScreen);
        }

        private void WindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by holding the left button on any element wired to
            // this handler.
            this.DragMove();
        }

        private void Button_Exit(object sender, RoutedEventArgs e) {
            App.Button_Exit(true);
        }

        /// <summary>
        /// The variables apply only when all four are set. For example, height 1080, width 1920 and
        /// both offsets 0 give a rectangle at 0,0 sized 1920 by 1080.
        /// </summary>
        private System.Drawing.Rectangle GetGALNOLINScreen() {
            var main_win = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;

            string screen_h = Environment.GetEnvironmentVariable("GALNOLIN_ScreenHeight");
            string screen_w = Environment.GetEnvironmentVariable("GALNOLIN_ScreenWidth");
            string offset_h = Environment.GetEnvironmentVariable("GALNOLIN_ScreenOffsetH");
            string offset_v = Environment.GetEnvironmentVariable("GALNOLIN_ScreenOffsetV");

            if (screen_h != null && screen_w != null && offset_h != null && offset_v != null) {
                try {
                    main_win.X = Convert.ToInt32(offset_h);
                    main_win.Y = Convert.ToInt32(offset_v);
                    main_win.Width = Convert.ToInt32(screen_w);
                    main_win.Height = Convert.ToInt32(screen_h);
                    return main_win;
                }
                catch (Exception) {
                   // A value that Convert.ToInt32 cannot parse may leave X or Y already changed,
                   // so the working area is read again rather than returning a half-overwritten
                   // rectangle.
                   main_win = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
                }
            }
            return main_win;
        }
    }
}
