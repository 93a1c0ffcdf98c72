/*
 * Plain view holding a list of strings, a selected index and two int callbacks. Each setter
 * returns early on an equal value and otherwise stores it and raises PropertyChanged under the
 * property's own name, so observers hear only about real changes. The constructor gives
 * ItemsSource an empty list so it starts non-null.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class SnapListView : View
    {
        public SnapListView()
        {
            //Ensure ItemsSource prop is a mutable list
            ItemsSource = new List<string>();
        }

        private Action<int> _selectedIndexChanged;

        public Action<int> SelectedIndexChanged
        {
            get { return _selectedIndexChanged; }
            set
            {
                // Delegate equality compares target and method, so assigning an equivalent
                // delegate raises no notification.
                if (object.Equals(_selectedIndexChanged, value))
                    return;
                _selectedIndexChanged = value;
                OnPropertyChanged();
            }
        }

        private Action<int> _scrollToPostion;
        public Action<int> ScrollToPostion
        {
            get { return _scrollToPostion; }
            set
            {
                if (object.Equals(_scrollToPostion, value))
                    return;
                _scrollToPostion = value;
                OnPropertyChanged();
            }
        }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The field starts at 0, so setting 0 before any other value raises nothing.
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
        
                OnPropertyChanged();

            }
        }

        private List<string> _itemsSource;
        public List<string> ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                // Lists compare by reference, so adding to the current list in place raises
                // nothing; assign a new list to notify.
                if (object.Equals(_itemsSource, value))
                    return;
                _itemsSource = value;

                OnPropertyChanged();
            }
        }

 
    }
}
