using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.UniversalLog.Commands;
using LORVIVIO.UniversalLog.View.Commands;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.View
{
    /// <summary>
    /// Interaction logic for UniversalLogControl.xaml
    /// </summary>
    public partial class UniversalLogControl : Editor.Controls.RsUserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Dependency property for the <see cref="SelectedItems"/> property.
        /// </summary>
        private static DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(
                "SelectedItems",
                typeof(IEnumerable<UniversalLogMessageViewModel>),
                typeof(UniversalLogControl),
                new FrameworkPropertyMetadata(Enumerable.Empty<UniversalLogMessageViewModel>()));

        /// <summary>
        /// Dependency property for the <see cref="SearchExpression"/> property.
        /// </summary>
        private static DependencyProperty SearchExpressionProperty =
            DependencyProperty.Register(
                "SearchExpression",
                typeof(Regex),
                typeof(UniversalLogControl),
                new FrameworkPropertyMetadata(null));
        #endregion

        #region Members
        /// <summary>
        /// A value indicating whether a scroll attempt is currently happening.
        /// </summary>
        private bool _attemptingScrollIntoView;

        /// <summary>
        /// The item that is trying to be scrolled into view if needed.
        /// </summary>
        private UniversalLogMessageViewModel _scrollIntoViewItem;

        /// <summary>
        /// The number of attempts that have have been made to scroll into view.
        /// </summary>
        private int _scrollIntoViewAttempts;

        /// <summary>
        /// A set of all the levels that should be showing in the data grid.
        /// </summary>
        private ISet<LogLevel> _allowedLevels;

        /// <summary>
        /// A set of all the filter file paths that should be hiding.
        /// </summary>
        private ISet<String> _filteredFiles;

        /// <summary>
        /// A flag that tells us whether it searching is occurring.
        /// </summary>
        private bool _searchFilteringEnabled;

        /// <summary>
        /// The action that is used to filter the data grid by file using a command interface.
        /// </summary>
        private FilterByFileAction _filterByFileAction;

        /// <summary>
        /// The filter by log level command action that has been created for this control.
        /// </summary>
        private FilterByLogLevelAction _filterByLogLevelAction;

        /// <summary>
        /// The copy action that has been created for this control.
        /// </summary>
        private CopyAction _copyAction;

        /// <summary>
        /// The search action that has been hooked up for this control.
        /// </summary>
        private SearchAction _searchAction;

        /// <summary>
        /// Timestamp unless a host sets another member before the first items source arrives.
        /// </summary>
        private InitialSortMember _initialSortMember = InitialSortMember.Timestamp;

        #endregion

        #region Constructors
        /// <summary>
        /// Static constructor that allows the override of default DependencyProperty behavior.
        /// </summary>
        static UniversalLogControl()
        {
            // Gives the control its own ItemsSource with a change callback; it is the same
            // property the ItemsSource accessors use, so setting that property triggers
            // OnItemsSourceChanged.
            ItemsControl.ItemsSourceProperty.AddOwner(
                typeof(UniversalLogControl),
                 new PropertyMetadata(null, OnItemsSourceChanged));
        }
        
        /// <summary>
        /// Initialises a new instance of the <see cref="UniversalLogControl"/> class.
        /// </summary>
        public UniversalLogControl()
        {
            // Every level starts allowed, matching FilterByLogLevelAction's empty hidden set.
            this._allowedLevels = new HashSet<LogLevel>();
            this._allowedLevels.AddRange((LogLevel[])Enum.GetValues(typeof(LogLevel)));
            this._filteredFiles = new HashSet<String>();
            // Must precede any use of DataGrid, which the XAML creates.
            this.InitializeComponent();

            ICollectionView view = CollectionViewSource.GetDefaultView(this.DataGrid.Items);
            if (view != null)
            {
                // Visible counts are recounted whenever the view's items change, including after
                // each refilter.
                view.CollectionChanged += this.OnVisibleItemsChanged;
            }

            this.DataContextChanged += this.OnDataContextChanged;
            this.DataGrid.SelectionChanged += this.OnSelectionChanged;
            // The grid shows whatever a host sets on this control's ItemsSource.
            this.DataGrid.SetBinding(DataGrid.ItemsSourceProperty, new Binding("ItemsSource") { Source = this });
            // DataContext is usually still null here; FilterByFileAction receives it later through
            // OnDataContextChanged.
            this.AttachCommandBindings();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Sets the member that is used to initially sort the data grid.
        /// </summary>
        public InitialSortMember InitialSortMember
        {
            // Only takes effect before the first items source is set.
            set { _initialSortMember = value; }
        }

        /// <summary>
        /// Gets or sets the collection of messages shown in the data grid.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(DataGrid.ItemsSourceProperty); }
            set { SetValue(DataGrid.ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets the regular expression that is used for search for messages in the data context.
        /// </summary>
        public Regex SearchExpression
        {
            get { return (Regex)GetValue(SearchExpressionProperty); }
            set { SetValue(SearchExpressionProperty, value); }
        }

        /// <summary>
        /// Gets the currently selected messages.
        /// </summary>
        public IEnumerable<UniversalLogMessageViewModel> SelectedItems
        {
            get { return (IEnumerable<UniversalLogMessageViewModel>)GetValue(SelectedItemsProperty); }
            // The value is only set internally through SetValue; any assignment here throws.
            set { throw new Exception("An attempt to modify a Read-Only property was made."); }
        }

        /// <summary>
        /// Gets a value indicating whether all the values we want to persist are
        /// defined through dependency properties. Setting this to true makes the LORVIVIO
        /// User Control automatically try to restore itself from a visual layout file.
        /// </summary>
        protected override bool MakeLayoutPersistent
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the action that is used to filter by files using a command interface.
        /// </summary>
        public FilterByFileAction FilterByFileAction
        {
            get { return _filterByFileAction; }
        }

        /// <summary>
        /// Gets the action that is used to filter by log level using a command interface.
        /// </summary>
        public FilterByLogLevelAction FilterByLogLevelAction
        {
            get { return _filterByLogLevelAction; }
        }

        /// <summary>
        /// Gets the action that is used to handle copying messages to the clipboard.
        /// </summary>
        public CopyAction CopyAction
        {
            get { return _copyAction; }
        }

        /// <summary>
        /// Gets the action that is used to search through messages using the command interface.
        /// </summary>
        public SearchAction SearchAction
        {
            get { return _searchAction; }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Called when the items source changes for this log viewer. This moves the initial
        /// sorting from the constructor to here so that we can do the sorting after
        /// the contents of the item source have actually changed.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            UniversalLogControl logViewer = s as UniversalLogControl;
            if (logViewer == null)
            {
                return;
            }

            // First items source: apply the initial sort. Later ones: reapply whatever sort the
            // user has on the grid.
            if (e.OldValue == null)
            {
                String sortColumn = String.Empty;
                switch (logViewer._initialSortMember)
                {
                    case InitialSortMember.LogLevel: sortColumn = "Level"; break;
                    case InitialSortMember.Timestamp: sortColumn = "LocalTimestamp"; break;
                    case InitialSortMember.Ticks: sortColumn = "Ticks"; break;
                    case InitialSortMember.SystemContext: sortColumn = "SystemContext"; break;
                    case InitialSortMember.MessageContext: sortColumn = "MessageContext"; break;
                    case InitialSortMember.FileContext: sortColumn = "FileContext"; break;
                    case InitialSortMember.Message: sortColumn = "Message"; break;
                    // An unmapped member leaves the grid unsorted.
                    default: return;
                }

                // Attempt to see if a column has already been sorted and if so we
                // don't want to add another sort to it
                DataGridColumn sortedColumn = null;
                foreach (DataGridColumn column in logViewer.DataGrid.Columns)
                {
                    // A column that already carries a sort direction, such as one restored from a
                    // layout, wins over the initial sort.
                    if (column.SortDirection != null)
                    {
                        return;
                    }

                    // Ordinal and case-sensitive: the column's SortMemberPath must equal the
                    // property name exactly.
                    if (String.CompareOrdinal(column.SortMemberPath, sortColumn) == 0)
                    {
                        sortedColumn = column;
                    }
                }

                if (sortedColumn == null)
                {
                    return;
                }

                // The direction only draws the column's arrow; the sort description does the
                // sorting, so both are set.
                sortedColumn.SortDirection = ListSortDirection.Ascending;
                logViewer.DataGrid.Items.SortDescriptions.Clear();
                SortDescription description = new SortDescription(sortColumn, ListSortDirection.Ascending);
                logViewer.DataGrid.Items.SortDescriptions.Add(description);
            }
            else
            {
                ListSortDirection direction = ListSortDirection.Ascending;
                DataGridColumn sortColumn = null;
                foreach (DataGridColumn column in logViewer.DataGrid.Columns)
                {
                    if (column.SortDirection != null)
                    {
                        // Only the first sorted column is kept, so a multi-column sort is reduced
                        // to one column.
                        direction = column.SortDirection.Value;
                        sortColumn = column;
                        break;
                    }
                }

                if (sortColumn == null)
                {
                    return;
                }

                // Queued rather than applied now, so it runs after the grid has handled the new
                // source; the selection is republished once the order is restored.
                logViewer.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            sortColumn.SortDirection = direction;
                            logViewer.DataGrid.Items.SortDescriptions.Clear();
                            SortDescription description = new SortDescription(sortColumn.SortMemberPath, direction);
                            logViewer.DataGrid.Items.SortDescriptions.Add(description);
                            logViewer.UpdateSelectedItems();
                        }),
                    DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Called when the selection in the data grid has changed so that the
        /// <see cref="SelectedItems"/> property can also be updated.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Updates the <see cref="SelectedItems"/> property using the data grids selected items.
        /// </summary>
        private void UpdateSelectedItems()
        {
            // OfType is lazy, so the property holds a live query over the grid's selection rather
            // than a snapshot.
            this.SetValue(SelectedItemsProperty, this.DataGrid.SelectedItems.OfType<UniversalLogMessageViewModel>());
        }

        /// <summary>
        /// Called when the items in the data grid has changed.
        /// </summary>
        private void OnVisibleItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ItemCollection items = sender as ItemCollection;
            if (items == null)
            {
                return;
            }

            // Reads DataContext on the UI thread even when the change is raised from another
            // thread.
            UniversalLogDataContext dc =
                this.Dispatcher.Invoke(() => this.DataContext as UniversalLogDataContext);
            // No counting happens while nothing is loaded.
            if (dc == null || !dc.AnyFilesLoaded)
            {
                return;
            }

            dc.UpdateVisibleCounts(items);
        }

        /// <summary>
        /// Contruct any action objects and attach command bindings.
        /// </summary>
        private void AttachCommandBindings()
        {
            // Copies the selection in the order the grid shows it, not the order it was selected.
            _copyAction = new CopyAction(this.SelectedItemsResolver);
            _copyAction.AddBinding(ApplicationCommands.Copy, this);

            _filterByLogLevelAction = new FilterByLogLevelAction(this.ControlResolver);
            _filterByLogLevelAction.AddBinding(UniversalLogCommands.FilterByLogLevel, this);

            // DataContext is usually null at this point; the action then waits for
            // OnDataContextChanged.
            _filterByFileAction = new FilterByFileAction(this.ControlResolver, this.DataContext as UniversalLogDataContext);
            _filterByFileAction.AddBinding(UniversalLogCommands.FilterByFile, this);

            _searchAction = new SearchAction(this.ControlResolver);
            _searchAction.AddBinding(this);
        }

        /// <summary>
        /// Event handler that is invoked when the data context of the 
        /// universal log control is changed.
        /// </summary>
        /// <param name="sender">
        /// The event sender (the universal log control).
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // The old context is passed so the action can unsubscribe from it before following
                // the new one.
                _filterByFileAction.UpdateDataContext(e.OldValue as UniversalLogDataContext, e.NewValue as UniversalLogDataContext);
            }
        }

        #endregion

        #region Command Resolvers
        /// <summary>
        /// Command resolver that finds the sorted selected items in the log control.
        /// </summary>
        public IEnumerable<UniversalLogMessageViewModel> SelectedItemsResolver(CommandData data)
        {
            CollectionView itemsView = (CollectionView)CollectionViewSource.GetDefaultView(this.DataGrid.Items);
            if (itemsView != null)
            {
                // Sorting by position in the view keeps copied lines in displayed order; an item
                // absent from the view gets -1 and comes first.
                return this.SelectedItems.OrderBy(item => itemsView.IndexOf(item));
            }
            else
            {
                return this.SelectedItems;
            }
        }
        
        public UniversalLogDataContext DataContextResolver(CommandData data)
        {
            UniversalLogDataContext context = null;
            // Invoke is used only off the UI thread; on it the context is read directly.
            if (!this.Dispatcher.CheckAccess())
            {
                context = this.Dispatcher.Invoke(() => this.DataContext as UniversalLogDataContext);
            }
            else
            {
                context = this.DataContext as UniversalLogDataContext;
            }

            return context;
        }

        /// <summary>
        /// Command resolver that returns this log control.
        /// </summary>
        private UniversalLogControl ControlResolver(CommandData data)
        {
            return this;
        }
        #endregion

        #region Filtering
        /// <summary>
        /// Adds the log level to the currently filtered levels.
        /// </summary>
        internal void AddAllowedFilterLevel(LogLevel level)
        {
            this._allowedLevels.Add(level);
            // A summary level follows its base level: showing Warnings also shows WarningsSummary,
            // and Errors shows ErrorsSummary.
            if (level == LogLevel.Warnings)
            {
                this._allowedLevels.Add(LogLevel.WarningsSummary);
            }

            if (level == LogLevel.Errors)
            {
                this._allowedLevels.Add(LogLevel.ErrorsSummary);
            }

            this.ForceFilter();
        }

        /// <summary>
        /// Removes the log level to the currently filtered levels.
        /// </summary>
        /// <param name="level">
        /// The log level that needs to be removed.
        /// </param>
        internal void RemoveAllowedFilterLevel(LogLevel level)
        {
            // Hiding Warnings or Errors also hides the matching summary level.
            this._allowedLevels.Remove(level);
            if (level == LogLevel.Warnings)
            {
                this._allowedLevels.Remove(LogLevel.WarningsSummary);
            }

            if (level == LogLevel.Errors)
            {
                this._allowedLevels.Remove(LogLevel.ErrorsSummary);
            }

            this.ForceFilter();
        }

        /// <summary>
        /// Hides the messages of the given file and refilters the datagrid.
        /// </summary>
        internal void AddFileFilter(String filepath)
        {
            this._filteredFiles.Add(filepath);
            this.ForceFilter();
        }

        /// <summary>
        /// Shows the messages of the given file again and refilters the datagrid.
        /// </summary>
        internal void RemoveFileFilter(String filepath)
        {
            this._filteredFiles.Remove(filepath);
            this.ForceFilter();
        }

        internal void SetSearchProperties(Regex expression, bool filter)
        {
            this.SearchExpression = expression;
            // Refilters when searching is switched on or off, and on every new expression while it
            // is on. Clearing a search that is already off does nothing.
            if (this._searchFilteringEnabled != filter || filter)
            {
                this._searchFilteringEnabled = filter;
                this.ForceFilter();
            }
        }

        /// <summary>
        /// Forces the filtering of the datagrid to occur by setting the filter property.
        /// </summary>
        private void ForceFilter()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.DataGrid.Items);
            if (view != null)
            {
                // Assigning Filter, even to the same method, makes the view re-evaluate every item
                // against the current sets.
                view.Filter = FilterItem;
            }
        }

        /// <summary>
        /// Predicate for filtering the individual data context messages.
        /// </summary>
        private bool FilterItem(object item)
        {
            UniversalLogMessageViewModel message = item as UniversalLogMessageViewModel;
            if (message == null)
            {
                // Anything that is not a message is hidden.
                return false;
            }

            bool searchResult = true;
            // With no expression, the search places no restriction.
            if (this._searchFilteringEnabled && this.SearchExpression != null)
            {
                searchResult = this.SearchExpression.IsMatch(message.Message);
            }

            // It has to satisfy all conditions to be allowed
            return searchResult &&
                this._allowedLevels.Contains(message.Level) &&
                !this._filteredFiles.Contains(message.FilePath);
        }
        #endregion

        #region Scrolling
        /// <summary>
        /// Scrolls the viewer in the data grid so that the selected item will now be in view.
        /// </summary>
        public void ScrollSelectionIntoView()
        {
            // Forces layout first so rows and the scroll viewer exist before scrolling.
            this.DataGrid.UpdateLayout();
            if (this.DataGrid.SelectedItem != null)
            {
                CollectionView itemsView = (CollectionView)CollectionViewSource.GetDefaultView(this.DataGrid.Items);
                this._scrollIntoViewItem = (UniversalLogMessageViewModel)this.DataGrid.SelectedItem;
                this._attemptingScrollIntoView = true;
                this._scrollIntoViewAttempts = 0;

                ScrollViewer viewer = this.DataGrid.GetVisualDescendent<ScrollViewer>();
                // Uses the item's index as the vertical offset, which matches item-based (logical)
                // scrolling.
                viewer.ScrollToVerticalOffset(itemsView.IndexOf(this.DataGrid.SelectedItem));

                // Need to check that the item is visible at some stage..lets start that as idle priority.
                this.Dispatcher.BeginInvoke(new Action(this.VisibilityCheck)
                , DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Scrolls the viewer in the data grid so that the last item will now be in view.
        /// </summary>
        public void ScrollToBottom()
        {
            this.DataGrid.UpdateLayout();
            ScrollViewer viewer = this.DataGrid.GetVisualDescendent<ScrollViewer>();
            if (viewer != null)
            {
                CollectionView itemsView = (CollectionView)CollectionViewSource.GetDefaultView(this.DataGrid.Items);
                if (itemsView.Count > 0)
                {
                    // The last item in the view's current sorted and filtered order.
                    this._scrollIntoViewItem = (UniversalLogMessageViewModel)itemsView.GetItemAt(itemsView.Count - 1);
                    this._attemptingScrollIntoView = true;
                    this._scrollIntoViewAttempts = 0;

                    viewer.ScrollToVerticalOffset(itemsView.Count - 1);

                    // Need to check that the item is visible at some stage..lets start that as idle priority.
                    this.Dispatcher.BeginInvoke(new Action(this.VisibilityCheck)
                    , DispatcherPriority.ApplicationIdle);
                }
            }
        }

        /// <summary>
        /// Performs a check to see if the scroll is finished off yet. I couldn't work out any better way to do this.
        /// </summary>
        private void VisibilityCheck()
        {
            // Up to 10 retries at idle priority: at most 11 checks and 10 ScrollIntoView calls
            // before it gives up. A new scroll request resets the item and the count, so pending
            // checks follow the newest item.
            if (this._attemptingScrollIntoView)
            {
                UserVisibilityAwareDataGridRowsPresenter presenter =
                    this.DataGrid.GetVisualDescendent<UserVisibilityAwareDataGridRowsPresenter>();
                // Null while the row is virtualized and has no container yet.
                DataGridRow row = (DataGridRow)this.DataGrid.ItemContainerGenerator.ContainerFromItem(this._scrollIntoViewItem);

                // FullyVisibleChildren reflects the presenter's last arrange pass, so the check is
                // only as current as that layout.
                if (row != null && presenter.FullyVisibleChildren.Contains(row))
                {
                    this._attemptingScrollIntoView = false;
                    return;
                }

                if (this._scrollIntoViewAttempts < 10)
                {
                    // Lets poke the scroll viewer again to see if we can smack it into shape
                    this._scrollIntoViewAttempts++;
                    this.DataGrid.ScrollIntoView(this._scrollIntoViewItem);

                    // And check again in idle time
                    this.Dispatcher.BeginInvoke(new Action(this.VisibilityCheck), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this._attemptingScrollIntoView = false;
                }
            }
        } 
        #endregion
    } // LORVIVIO.UniversalLog.View.UniversalLogControl {Class}

    /// <summary>
    /// A rows presenter that records, on every arrange, which rows lie wholly or partly inside the
    /// scroll viewport.
    /// </summary>
    public class UserVisibilityAwareDataGridRowsPresenter : DataGridRowsPresenter
    {
        private IList<UIElement> _partiallyVisibleChildren;

        private IList<UIElement> _fullyVisibleChildren;

        public UserVisibilityAwareDataGridRowsPresenter()
        {
            this._partiallyVisibleChildren = new List<UIElement>();
            this._fullyVisibleChildren = new List<UIElement>();
        }

        public IList<UIElement> PartiallyVisibleChildren
        {
            get { return this._partiallyVisibleChildren; }
        }

        public IList<UIElement> FullyVisibleChildren
        {
            get { return this._fullyVisibleChildren; }
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The base arrange runs first so the rows have their final positions before visibility
            // is measured.
            var desiredBounds = base.ArrangeOverride(arrangeSize);

            // Rebuilt on every arrange, so the lists only describe the latest layout.
            this._partiallyVisibleChildren.Clear();
            this._fullyVisibleChildren.Clear();

            ScrollContentPresenter scrollContentPresenter =
                this.GetVisualAncestor<ScrollContentPresenter>();

            // Without a ScrollContentPresenter ancestor both lists stay empty.
            if (scrollContentPresenter != null)
            {
                // The viewport in the ScrollContentPresenter's own coordinates, starting at 0,0.
                Rect bounds = new Rect(0, 0, scrollContentPresenter.ActualWidth,
                    scrollContentPresenter.ActualHeight);

                foreach (FrameworkElement child in this.InternalChildren)
                {
                    if (child != null)
                    {
                        Rect visibleChildBounds = child.TransformToAncestor(scrollContentPresenter)
                            .TransformBounds(new Rect(0, 0, child.ActualWidth, child.ActualHeight));

                        // Only two corners are tested. With a viewport 100 high, a row at y 90 and
                        // 20 high has its top-left inside and its bottom-right at 110 outside, so
                        // it counts as partly but not fully visible. A row wider than the viewport
                        // is never fully visible.
                        bool topLeftVisible = bounds.Contains(visibleChildBounds.TopLeft);
                        bool bottomRightVisible = bounds.Contains(visibleChildBounds.BottomRight);

                        if (topLeftVisible)
                        {
                            if (bottomRightVisible)
                            {
                                this._fullyVisibleChildren.Add(child);
                            }
                        }

                        // Fully visible rows are included here as well.
                        if (topLeftVisible || bottomRightVisible)
                        {
                            this._partiallyVisibleChildren.Add(child);
                        }
                    }
                }
            }

            return desiredBounds;
        }
    } // LORVIVIO.UniversalLog.View.UserVisibilityAwareDataGridRowsPresenter {Class}

    /// <summary>
    /// A Enum that represents the member that is chosen to choose the initial sorting
    /// of the data grids contents.
    /// </summary>
    public enum InitialSortMember
    {
        /// <summary>
        /// Sorts the grids contents by the log level it's associated with.
        /// </summary>
        LogLevel,

        /// <summary>
        /// Sorts the grids contents by the timestamp of the log message.
        /// </summary>
        Timestamp,

        /// <summary>
        /// Sorts the grids contents by the time the log message was created.
        /// </summary>
        Ticks,
        
        /// <summary>
        /// Sorts the grids contents by the system context of the log message.
        /// </summary>
        SystemContext,

        /// <summary>
        /// Sorts the grids contents by the message context of the log message.
        /// </summary>
        MessageContext,

        /// <summary>
        /// Sorts the grids contents by the file context of the log message.
        /// </summary>
        FileContext,

        /// <summary>
        /// Sorts the grids contents by the message.
        /// </summary>
        Message
    }
} // LORVIVIO.UniversalLog.View {Namespace}
