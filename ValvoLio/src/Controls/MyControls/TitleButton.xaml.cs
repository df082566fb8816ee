/*
 * Makes a tab-like header button with an icon and a caption. A click selects it and deselects
 * every other TitleButton that shares its visual parent. Changing IsSelect swaps the icon between
 * image0 and image1, recolours the caption and raises SelectChanged, but only when the value
 * actually changes. Setting either image reapplies the current look, so images assigned after
 * construction still show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValvoLio.Controls.MyControls
{

    public partial class TitleButton : UserControl
    {
        #region EventSelectChanged
        public delegate void EventSelectChanged(object sender, bool state);
        public event EventSelectChanged SelectChanged;

        #endregion
        private bool _isSelect = false;
        public string txt
        {
            get => title.Text;
            set => title.Text = value;
        }

        public bool IsSelect
        {
            get => _isSelect;
            set
            {
                // The early return keeps repeated assignments from raising SelectChanged.
                if (IsSelect == value) return;
                _isSelect = value;
                Select_Changed();
                SelectChanged?.Invoke(this, IsSelect);
            }
        }

        private void Select_Changed()
        {
            if (IsSelect == false)
            {
                imageico.Source = image0;
                title.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x8E, 0x96, 0x9B));
            }
            else
            {
                imageico.Source = image1;
                title.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x47, 0xfd, 0x01));
            }
        }

        private ImageSource _image0;
        public ImageSource image0
        {
            get => _image0;
            set
            {
                _image0 = value;
                Select_Changed();
            }
        }

        private ImageSource _image1;
        public ImageSource image1
        {
            get => _image1;
            set
            {
                _image1 = value;
                Select_Changed();
            }
        }



        public TitleButton()
        {
            InitializeComponent();
            // Applies the unselected look before any image is set, so image0 may still be null
            // here.
            Select_Changed();
        }

        /// <summary>
        /// Clicking a button that is already selected does nothing, so clicking it again never
        /// clears the selection. Siblings are deselected before this one is selected, so
        /// SelectChanged handlers see the old selection end first. Only direct children of the same
        /// visual parent are searched.
        /// </summary>
        private void Panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (IsSelect == false)
                {
                    DependencyObject parent = VisualTreeHelper.GetParent(this);
                    if (parent != null)
                    {
                        int childCount = VisualTreeHelper.GetChildrenCount(parent);
                        for (int i = 0; i < childCount; i++)
                        {
                            var button = VisualTreeHelper.GetChild(parent, i) as TitleButton;
                            if (button != null)
                            {
                                if (button != this)
                                {
                                    button.IsSelect = false;
                                }
                            }
                        }
                    }
                    IsSelect = true;
                }
            }
            catch (Exception ex)
            {

            }

        }
    }
}
