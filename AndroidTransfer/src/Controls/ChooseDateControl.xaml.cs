/*
 * Drives a date, time and reminder picker. Clicking the date text opens a calendar popup preloaded
 * from that text, and picking a date writes it back in short-date form. The hour and minute boxes
 * reformat typed numbers to two digits, and a day-state list and a reminder list each fill a text
 * element from the chosen item. The calendar, popupOperate and ReminderPopup popups share
 * ClosePopup, which each opener calls first. The reminder list stores the chosen item's name and
 * tag on ReminderGroupText, and the reminder panel reads that tag back to re-mark the matching
 * item before reopening the list.
 */
using static AndroidTransfer.Model.CalendarItemModel;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// ChooseDateControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChooseDateControl : UserControl
    {
        public ChooseDateControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Closes any open popup, loads the calendar with the date now shown, then opens the
        /// calendar. DateTime.Parse expects the text in the short-date form written by
        /// ChooseDataPanel_SelectedDatesChanged.
        /// </summary>
        private void DateTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClosePopup();
            if (!string.IsNullOrEmpty(DateTimeText.Text))
            {
                ChooseDataPanel.SelectedDate = DateTime.Parse(DateTimeText.Text);
            }


            // Opening comes after SelectedDate is set because assigning SelectedDate can raise
            // ChooseDataPanel_SelectedDatesChanged, which calls ClosePopup; in the other order
            // that call could close the calendar just opened.
            if (!Calendar.IsOpen)
            {
                Calendar.IsOpen = true;
            }
        }



        /// <summary>
        /// Writes the picked date as a current-culture short date string and closes the popup; a
        /// cleared selection (no value) leaves the text as it was.
        /// </summary>
        private void ChooseDataPanel_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ChooseDataPanel.SelectedDate.HasValue)
            {
                return;
            }
            DateTime date = (DateTime)ChooseDataPanel.SelectedDate;
            DateTimeText.Text = date.ToShortDateString();
            ClosePopup();
        }

        /// <summary>
        /// Keeps the hour box at two digits, capped at 12. Example: typing 1 gives "01"; typing 5
        /// next gives "015", parsed as 15 and replaced by "12". Text that is not an integer, such
        /// as an empty box, is left alone.
        /// </summary>
        private void HourTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int hour = 0;
            if (int.TryParse(HourTextbox.Text, out hour))
            {
                if (hour > 12)
                {
                    HourTextbox.Text = "12";
                }
                else
                {
                    HourTextbox.Text = hour.ToString("00");
                }
                // Replacing Text can move the caret, so it is put back at the end and typing
                // continues after the last digit.
                HourTextbox.CaretIndex = HourTextbox.Text.Length;
            }
        }
        /// <summary>
        /// Same two-digit formatting for minutes, but a value above 59 resets the box to "00"
        /// instead of capping. Example: "05" then 6 gives "056", parsed as 56 and shown as "56"; a
        /// further 7 gives 567, which becomes "00".
        /// </summary>
        private void MinuteTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int hour = 0;
            if (int.TryParse(MinuteTextbox.Text, out hour))
            {
                if (hour > 59)
                {
                    MinuteTextbox.Text = "00";
                }
                else
                {
                    MinuteTextbox.Text = hour.ToString("00");
                }
                MinuteTextbox.CaretIndex = MinuteTextbox.Text.Length;
            }
        }

        /// <summary>
        /// Opens the day-state popup after closing whichever popup was open.
        /// </summary>
        private void DayState_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            ClosePopup();
            if (!popupOperate.IsOpen)
            {
                popupOperate.IsOpen = true;
            }
        }

        /// <summary>
        /// Shows the reminder-time area only while IsChecked is true; unchecked or null collapses
        /// it.
        /// </summary>
        private void ChooseReminder_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            if (ChooseReminder.IsChecked == true)
            {
                ShowReminderDate.Visibility = Visibility.Visible;
            }
            else
            {
                ShowReminderDate.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Before opening the reminder list, re-marks it from the tag stored by
        /// ReminderGroup_SelectionChanged. If no reminder has been picked yet, the tag is null and
        /// the popup stays closed.
        /// </summary>
        private void HowLongReminderPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClosePopup();
            if (ReminderGroupText.Tag == null)
            {
                return;
            }
            string tagStr = ReminderGroupText.Tag.ToString();
            if (ReminderGroup.Items != null && ReminderGroup.Items.Count > 0)
            {
                // Each OperateViewModel whose TagName equals the stored tag gets IsSelected true
                // and every other one false. SelectedValue is set to the index of a match, the
                // last match if several share the tag. Items of other types are skipped.
                for (int i = 0; i < ReminderGroup.Items.Count; i++)
                {

                    if (ReminderGroup.Items[i] is OperateViewModel)
                    {
                        OperateViewModel model = ReminderGroup.Items[i] as OperateViewModel;
                        if (model.TagName == tagStr)
                        {
                            model.IsSelected = true;
                            ReminderGroup.SelectedValue = i;
                        }
                        else
                        {
                            model.IsSelected = false;
                        }
                    }
                }
            }

            if (!ReminderPopup.IsOpen)
            {
                ReminderPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Marks every key other than the top-row digits and the numeric-keypad digits as handled.
        /// </summary>
        private void HourTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
            }
            else
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Closes the three popups. The openers call this before showing their own popup, and the
        /// hour box calls it on focus, so opening one popup hides the rest.
        /// </summary>
        public void ClosePopup()
        {
            if (popupOperate.IsOpen)
            {
                popupOperate.IsOpen = false;
            }
            if (ReminderPopup.IsOpen)
            {
                ReminderPopup.IsOpen = false;
            }
            if (Calendar.IsOpen)
            {
                Calendar.IsOpen = false;
            }
            if (Calendar.IsOpen)
            {
                Calendar.IsOpen = false;
            }
        }

        private void HourTextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }


        /// <summary>
        /// When an item is added to the selection, shows its DayType text and closes the popup; an
        /// added item of another type still closes the popup but leaves the text unchanged.
        /// </summary>
        private void DayStateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is SelectDyaType)
                {
                    SelectDyaType selectModel = e.AddedItems[0] as SelectDyaType;
                    DayStateText.Text = selectModel.DayType;
                }
                ClosePopup();
            }
        }
        /// <summary>
        /// Sets the visible text from OperateName and Tag from TagName, the key
        /// HowLongReminderPanel_MouseLeftButtonDown matches on. A cleared selection leaves both
        /// unchanged.
        /// </summary>
        private void ReminderGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReminderGroup.SelectedItem is OperateViewModel)
            {
                OperateViewModel model = ReminderGroup.SelectedItem as OperateViewModel;
                ReminderGroupText.Text = model.OperateName;
                ReminderGroupText.Tag = model.TagName;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
         
        }
    }
}
