/*
 * Drives three cascading drop-downs (organisation, location and kiosk) whose lists arrive one at a
 * time and whose selections are pushed into App.m_StateMachine.CommunicationsIF. Each SetX method
 * fills its combo through App.SetData, stops the matching spinner and reports an empty list. A
 * selection change clears the downstream selections, re-pushes all three values, marks the
 * matching state-machine step complete and starts the spinner for the list now awaited. Unlock
 * enables each lower combo only when the one above has a selection and its own list has items, and
 * Next is enabled only once a kiosk is selected.
 */
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WayfinderConfig
{
    /// <summary>
    /// Interaction logic for PageSelections.xaml
    /// </summary>
    public partial class PageSelections : UserControl
    {
        /// <summary>
        /// Names which of the three combos a data load or selection change concerns.
        /// </summary>
        public enum EComboBoxChanged    { eOrganisation, eProject, eKiosk }
        /// <summary>
        /// Brush applied to a combo's text once its list has arrived; its colour is set in the
        /// constructor.
        /// </summary>
        SolidColorBrush m_ActiveText    = new SolidColorBrush();


        public PageSelections()
        {
            InitializeComponent();

            m_ActiveText.Color = Colors.SlateGray;

            // The organisation spinner runs from construction until SetOrganisations delivers the
            // first list.
            EnableSpinner(SpinnerOrg, true);
        }


        public void SetOrganisations(List<string> data)
        {
            // App.SetData receives the list, a label word, the combo, the setter that stores a
            // selection, and ComboBoxChanged with this combo's enum value.
            App.SetData(data, "organisations", ComboOrg, App.m_StateMachine.CommunicationsIF.SetOrganisation, ComboBoxChanged, EComboBoxChanged.eOrganisation);
            ComboOrg.Foreground = m_ActiveText;
            EnableSpinner(SpinnerOrg, false);
            // After loading, refreshes the empty-list message and re-evaluates which combos are
            // enabled.
            ComboBoxDataChanged(EComboBoxChanged.eOrganisation);
        }

        public void SetLocations(List<string> data)
        {
            App.SetData(data, "projects", ComboLoc, App.m_StateMachine.CommunicationsIF.SetProject, ComboBoxChanged, EComboBoxChanged.eProject);
            ComboLoc.Foreground = m_ActiveText;
            EnableSpinner(SpinnerLoc, false);
            ComboBoxDataChanged(EComboBoxChanged.eProject);
        }

        public void SetKiosks(List<string> data)
        {
            App.SetData(data, "kiosk ids", ComboKiosk, App.m_StateMachine.CommunicationsIF.SetKiosk, ComboBoxChanged, EComboBoxChanged.eKiosk);
            ComboKiosk.Foreground = m_ActiveText;
            EnableSpinner(SpinnerKiosk, false);
            ComboBoxDataChanged(EComboBoxChanged.eKiosk);
        }

        public void CalculateEnableNext()
        {
            // Next is always made visible; it is enabled only when all three lists have items and
            // a kiosk is selected.
            if ((ComboOrg.Items.Count > 0) && (ComboLoc.Items.Count > 0) && (ComboKiosk.Items.Count > 0) && (ComboKiosk.SelectedIndex > -1))
            {
                ButtonNext.Visibility = System.Windows.Visibility.Visible;
                ButtonNext.IsEnabled = true;
            }
            else
            {
                ButtonNext.Visibility = System.Windows.Visibility.Visible;
                ButtonNext.IsEnabled = false;
            }
        }

        private void Button_Next(object sender, RoutedEventArgs e)
        {
            App.Button_Next();
        }

        private void Button_Back(object sender, RoutedEventArgs e)
        {
            App.Button_Back();
        }

        /// <summary>
        /// The three selection handlers differ only in the enum value they pass to the shared path.
        /// </summary>
        public void OrganisationChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxChanged(EComboBoxChanged.eOrganisation);
        }

        public void LocationChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxChanged(EComboBoxChanged.eProject);
        }
        public void KioskChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxChanged(EComboBoxChanged.eKiosk);
        }

        public void ComboBoxDataChanged(EComboBoxChanged whatsChanged)
        {
            // Only the combo named by whatsChanged is checked, and its result replaces any earlier
            // message.
            String thisMessage = "";

            switch (whatsChanged)
            {
                case EComboBoxChanged.eOrganisation: thisMessage = (ComboOrg.Items.Count == 0) ? "No organisations available" : ""; break;
                case EComboBoxChanged.eProject     : thisMessage = (ComboLoc.Items.Count == 0) ? "No locations available for the selected organisation" : ""; break;
                case EComboBoxChanged.eKiosk       : thisMessage = (ComboKiosk.Items.Count == 0) ? "No units available for the selected location" : ""; break;
            }

            ErrorMessage.Text   = thisMessage;

            // Unlock runs after every data load, so a newly filled list becomes selectable once
            // its parent has a selection.
            Unlock();
        }

        public void ComboBoxChanged(EComboBoxChanged whatsChanged)
        {
            switch (whatsChanged)
            {
                // Clearing the downstream selections first makes the pushes below send empty
                // strings; picking a new organisation stores it, stores "" for project and kiosk,
                // and leaves Next disabled because the kiosk index is then -1.
                case EComboBoxChanged.eOrganisation: ComboLoc.SelectedItem = null; ComboKiosk.SelectedItem = null; break;
                case EComboBoxChanged.eProject     : ComboKiosk.SelectedItem = null; break;
                case EComboBoxChanged.eKiosk       : break;
            }

            // All three values are pushed on every change, top to bottom; each level with a
            // selection hides the next level's spinner, which the branch below may start again.
            ComboBoxChanged(ComboOrg,  LabelOrg,  SpinnerLoc,      App.m_StateMachine.CommunicationsIF.SetOrganisation);
            ComboBoxChanged(ComboLoc,  LabelLoc,  SpinnerKiosk,    App.m_StateMachine.CommunicationsIF.SetProject);
            ComboBoxChanged(ComboKiosk,LabelKiosk,null,            App.m_StateMachine.CommunicationsIF.SetKiosk);

            // Each branch requires every level above to hold a non-empty name before marking its
            // step complete; the organisation and project branches also start the spinner for the
            // list now awaited.
            if ((whatsChanged == EComboBoxChanged.eOrganisation) && (App.m_StateMachine.CommunicationsIF.GetOrganisationName() != ""))
            {
                App.m_StateMachine.SetStepComplete(StateMachine.ESteps.eSelectOrganisation, StateMachine.NextPages.EAction.eNext);
                EnableSpinner(SpinnerLoc, true);
            }
            else if ((whatsChanged == EComboBoxChanged.eProject)
                   && (App.m_StateMachine.CommunicationsIF.GetOrganisationName() != "") && (App.m_StateMachine.CommunicationsIF.GetProjectName() != ""))
            {
                EnableSpinner(SpinnerKiosk, true);
                App.m_StateMachine.SetStepComplete(StateMachine.ESteps.eSelectProject, StateMachine.NextPages.EAction.eNext);
            }
            else if ((whatsChanged == EComboBoxChanged.eKiosk)
                  && (App.m_StateMachine.CommunicationsIF.GetOrganisationName() != "") && (App.m_StateMachine.CommunicationsIF.GetProjectName() != "")
                  && (App.m_StateMachine.CommunicationsIF.GetKioskName() != ""))
            {
                App.m_StateMachine.SetStepComplete(StateMachine.ESteps.eSelectKiosk, StateMachine.NextPages.EAction.eNext);
            }

            CalculateEnableNext();

            // The message is cleared after any selection change, including a message set earlier
            // by ComboBoxDataChanged.
            ErrorMessage.Text   = "";
        }

        private void ComboBoxChanged(ComboBox thisCombo, Label thisComboLabel, ImageAwesome nextSpinner, Action<String> setFunction)
        {
            // With a selection, hides the placeholder label, stops nextSpinner and stores the
            // item's string; without one, shows the label and stores an empty string.
            if (thisCombo.SelectedItem != null)
            {
                thisComboLabel.Visibility = Visibility.Hidden;
                EnableSpinner(nextSpinner, false);
                setFunction(thisCombo.SelectedItem.ToString());
            }
            else
            {
                thisComboLabel.Visibility = Visibility.Visible;
                setFunction("");
            }
        }

        private void EnableSpinner(ImageAwesome spinner, bool enabled)
        {
            // A null spinner is ignored, which is how the kiosk level, with no list after it, is
            // passed in.
            if (spinner != null)
            {
                spinner.Spin = enabled;
                spinner.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;

            }
        }





        public void Lock()
        {
            // Disables all three combos; a later Unlock restores them by the cascade rule.
            ComboOrg.IsEnabled  = false;
            ComboLoc.IsEnabled  = false;
            ComboKiosk.IsEnabled= false;
        }
        public void Unlock()
        {
            ComboOrg.IsEnabled  = true;            
            // Each level also requires the one above it to be enabled, so an organisation with no
            // selection keeps both lower combos disabled even if their lists hold items.
            ComboLoc.IsEnabled  = (ComboOrg.IsEnabled == true) && (ComboOrg.SelectedIndex > -1) && (ComboLoc.Items.Count > 0);
            ComboKiosk.IsEnabled= (ComboLoc.IsEnabled == true) && (ComboLoc.SelectedIndex > -1) && (ComboKiosk.Items.Count > 0);
        }

    }
}
