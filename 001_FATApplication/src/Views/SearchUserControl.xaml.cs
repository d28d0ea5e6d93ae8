/*
 * Search box of the result and discovery lists: the text typed filters the rows of the tree list it
 * is pointed at (Target) by name or path. Pointing it at another list filters that one with the
 * current text.
 */
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace FAT.Application.Views
{
    public partial class SearchUserControl : UserControl
    {
        private GridViewDataControl _target;

        public SearchUserControl()
        {
            InitializeComponent();
        }

        public GridViewDataControl Target
        {
            get { return _target; }
            set
            {
                _target = value;
                ApplyFilter();
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            if (_target == null)
                return;
            var search = text.Text;
            _target.Items.Filter = string.IsNullOrEmpty(search) ? null : new System.Predicate<object>(o => SearchFilter.Matches(o, search));
        }
    }
}
