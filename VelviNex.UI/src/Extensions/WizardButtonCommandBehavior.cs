/*
 * Drives the Help, Cancel, Finish, Back and Next buttons of an Xceed Wizard from commands looked
 * up through Extensions.Wizard, first on the current page and then on the wizard. Each PageChanged
 * reselects every command, parameter and button content, then runs the initialise command; button
 * events execute the matching command. The wizard's and the page's Can* flags are rewritten from
 * CanExecute when a command raises CanExecuteChanged, when the page changes or, while the wizard
 * is loaded, on each CommandManager requery. With no command, a flag falls back to a per-page
 * default kept in dictionaries whose wizard entry is captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace VelviNex.UI.Extensions
{
    internal class WizardButtonCommandBehavior
    {
        private ICommand _cancelCommand;
        private ICommand _helpCommand;
        private ICommand _previousCommand;
        private ICommand _nextCommand;
        private ICommand _finishCommand;

        private WizardPage _currentPage;

        /// <summary>
        /// Per-action defaults keyed by page, plus the wizard itself as the key for the values
        /// captured at construction. A page's entry is its own flag as first seen, or the wizard's
        /// entry when that flag is null. An entry is used only while no command is set for that
        /// action.
        /// </summary>
        private readonly Dictionary<object, bool> _defaultCanHelp;
        private readonly Dictionary<object, bool> _defaultCanCancel;
        private readonly Dictionary<object, bool> _defaultCanFinish;
        private readonly Dictionary<object, bool> _defaultCanSelectPrevious;
        private readonly Dictionary<object, bool> _defaultCanSelectNext;

        /// <summary>
        /// Button contents as the wizard had them at construction; these are the last fallback when
        /// neither the page nor the wizard supplies content.
        /// </summary>
        private readonly object _defaultHelpButtonContent;
        private readonly object _defaultCancelButtonContent;
        private readonly object _defaultFinishButtonContent;
        private readonly object _defaultBackButtonContent;
        private readonly object _defaultNextButtonContent;

        public Xceed.Wpf.Toolkit.Wizard Wizard { get; }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }

            set
            {
                // Rebinding unhooks the old command first, so only the command now assigned can
                // change the Cancel flags; the setters of the other four commands follow the same
                // steps.
                if (_cancelCommand == value)
                    return;

                if (_cancelCommand != null)
                    _cancelCommand.CanExecuteChanged -= OnCancelCommandExecuteChanged;

                _cancelCommand = value;

                if (_cancelCommand != null)
                    _cancelCommand.CanExecuteChanged += OnCancelCommandExecuteChanged;
            }
        }

        public object CancelCommandParameter { get; set; }

        public ICommand HelpCommand
        {
            get
            {
                return _helpCommand;
            }

            set
            {
                if (_helpCommand == value)
                    return;

                if (_helpCommand != null)
                    _helpCommand.CanExecuteChanged -= OnHelpCommandExecuteChanged;

                _helpCommand = value;

                if (_helpCommand != null)
                    _helpCommand.CanExecuteChanged += OnHelpCommandExecuteChanged;
            }
        }

        public object HelpCommandParameter { get; set; }

        public ICommand FinishCommand
        {
            get
            {
                return _finishCommand;
            }

            set
            {
                if (_finishCommand == value)
                    return;

                if (_finishCommand != null)
                    _finishCommand.CanExecuteChanged -= OnFinishCommandExecuteChanged;

                _finishCommand = value;

                if (_finishCommand != null)
                    _finishCommand.CanExecuteChanged += OnFinishCommandExecuteChanged;
            }
        }

        public object FinishCommandParameter { get; set; }

        public ICommand PreviousCommand
        {
            get
            {
                return _previousCommand;
            }

            set
            {
                if (_previousCommand == value)
                    return;

                if (_previousCommand != null)
                    _previousCommand.CanExecuteChanged -= OnPreviousCommandExecuteChanged;

                _previousCommand = value;

                if (_previousCommand != null)
                    _previousCommand.CanExecuteChanged += OnPreviousCommandExecuteChanged;
            }
        }

        public object PreviousCommandParameter { get; set; }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand;
            }

            set
            {
                if (_nextCommand == value)
                    return;

                if (_nextCommand != null)
                    _nextCommand.CanExecuteChanged -= OnNextCommandExecuteChanged;

                _nextCommand = value;

                if (_nextCommand != null)
                    _nextCommand.CanExecuteChanged += OnNextCommandExecuteChanged;
            }
        }

        public object NextCommandParameter { get; set; }

        public ICommand InitialiseCommand { get; set; }

        public object InitialiseCommandParameter { get; set; }

        /// <summary>
        /// Null when neither the page nor the wizard sets a value; only true makes OnPrevious and
        /// OnNext cancel the wizard's own page step after running the command.
        /// </summary>
        public bool? DisableAutomaticNavigation { get; set; }

        public WizardPage CurrentPage
        {
            get
            {
                return _currentPage;
            }

            set
            {
                if (_currentPage == value)
                    return;

                // IsCurrentPage moves from the old page to the new one; SetCurrentValue changes
                // the value without replacing any binding set on it.
                _currentPage?.SetCurrentValue(Extensions.Wizard.IsCurrentPageProperty, false);
                _currentPage = value;
                _currentPage?.SetCurrentValue(Extensions.Wizard.IsCurrentPageProperty, true);

                // When called from OnPageChanged, this is already the wizard's current page; when
                // set from elsewhere, this moves the wizard to the given page.
                Wizard.CurrentPage = _currentPage;
            }
        }

        public WizardButtonCommandBehavior(Xceed.Wpf.Toolkit.Wizard wizard)
        {
            if (wizard == null)
                throw new ArgumentNullException("wizard");

            // Each default table starts with the wizard's own flag under the wizard key, so a
            // lookup for a page whose flag is null, or for no page, finds a value.
            _defaultCanHelp = new Dictionary<object, bool>
            {
                { wizard, wizard.CanHelp },
            };

            _defaultCanFinish = new Dictionary<object, bool>
            {
                { wizard, wizard.CanFinish },
            };

            _defaultCanCancel = new Dictionary<object, bool>
            {
                { wizard, wizard.CanCancel },
            };

            _defaultCanSelectPrevious = new Dictionary<object, bool>
            {
                { wizard, wizard.CanSelectPreviousPage },
            };

            _defaultCanSelectNext = new Dictionary<object, bool>
            {
                { wizard, wizard.CanSelectNextPage },
            };

            _defaultHelpButtonContent = wizard.HelpButtonContent;
            _defaultCancelButtonContent = wizard.CancelButtonContent;
            _defaultFinishButtonContent = wizard.FinishButtonContent;
            _defaultBackButtonContent = wizard.BackButtonContent;
            _defaultNextButtonContent = wizard.NextButtonContent;

            // Weak subscriptions by event name let the wizard raise these events without keeping
            // this behaviour alive; Previous and Next use CancelRoutedEventArgs so their handlers
            // can stop the wizard's own navigation.
            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, RoutedEventArgs>.AddHandler(wizard, "Help", OnHelp);
            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, RoutedEventArgs>.AddHandler(wizard, "Cancel", OnCancel);
            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, RoutedEventArgs>.AddHandler(wizard, "Finish", OnFinish);

            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, CancelRoutedEventArgs>.AddHandler(wizard, "Previous", OnPrevious);
            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, CancelRoutedEventArgs>.AddHandler(wizard, "Next", OnNext);

            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, RoutedEventArgs>.AddHandler(wizard, "PageChanged", OnPageChanged);

            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, RoutedEventArgs>.AddHandler(wizard, "Unloaded", OnUnloaded);

            Wizard = wizard;

            // RequerySuggested is a static event, so it is joined only while the wizard is loaded:
            // now if it already is, and again on each Loaded after an Unloaded.
            if (Wizard.IsLoaded)
                CommandManager.RequerySuggested += OnRequerySuggested;
            WeakEventManager<Xceed.Wpf.Toolkit.Wizard, RoutedEventArgs>.AddHandler(wizard, "Loaded", OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CommandManager.RequerySuggested += OnRequerySuggested;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.RequerySuggested -= OnRequerySuggested;
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            // With no Help command, the click only reaches the wizard's own handling.
            HelpCommand?.Execute(HelpCommandParameter);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            CancelCommand?.Execute(CancelCommandParameter);
        }

        private void OnFinish(object sender, RoutedEventArgs e)
        {
            FinishCommand?.Execute(FinishCommandParameter);
        }

        /// <summary>
        /// With no command, the wizard steps back as usual. Otherwise the command runs if it can,
        /// and the wizard's own step is cancelled when navigation is disabled or when the command
        /// has already moved to another page, so the wizard does not move a second time. For
        /// example, on page 3 a command that jumps to page 1 makes CurrentPage differ from oldPage,
        /// and the wizard stays on page 1. A command that cannot run cancels the step.
        /// </summary>
        private void OnPrevious(object sender, CancelRoutedEventArgs e)
        {
            if (PreviousCommand == null)
                return;

            var oldPage = Wizard.CurrentPage;

            if (PreviousCommand.CanExecute(PreviousCommandParameter))
            {
                PreviousCommand?.Execute(PreviousCommandParameter);

                e.Cancel = DisableAutomaticNavigation is true || Wizard.CurrentPage != oldPage;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Mirrors OnPrevious for the Next button: the wizard advances by itself only when a
        /// runnable command leaves the page unchanged and automatic navigation is not disabled.
        /// </summary>
        private void OnNext(object sender, CancelRoutedEventArgs e)
        {
            if (NextCommand == null)
                return;

            var oldPage = Wizard.CurrentPage;

            if (NextCommand.CanExecute(NextCommandParameter))
            {
                NextCommand?.Execute(NextCommandParameter);

                e.Cancel = DisableAutomaticNavigation is true || Wizard.CurrentPage != oldPage;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// CurrentPage is synced first so the old page loses IsCurrentPage. The Update calls then
        /// read the new page's settings, and the five button updates also recompute their flags.
        /// The initialise command runs last because UpdateInitialiseCommand has only just chosen it
        /// and its parameter.
        /// </summary>
        private void OnPageChanged(object sender, RoutedEventArgs e)
        {
            CurrentPage = Wizard.CurrentPage;

            UpdateHelpCommand();
            UpdateCancelCommand();
            UpdateFinishCommand();
            UpdatePreviousCommand();
            UpdateNextCommand();
            UpdateInitialiseCommand();
            UpdateAutomaticNavigation();

            InitialiseCommand?.Execute(InitialiseCommandParameter);
        }

        /// <summary>
        /// Recomputes all five button flags on each CommandManager requery; the Wizard passed as
        /// sender is not read by those handlers.
        /// </summary>
        private void OnRequerySuggested(object sender, EventArgs e)
        {
            OnHelpCommandExecuteChanged(Wizard, EventArgs.Empty);
            OnCancelCommandExecuteChanged(Wizard, EventArgs.Empty);
            OnFinishCommandExecuteChanged(Wizard, EventArgs.Empty);
            OnPreviousCommandExecuteChanged(Wizard, EventArgs.Empty);
            OnNextCommandExecuteChanged(Wizard, EventArgs.Empty);
        }

        /// <summary>
        /// The page's original CanCancel is stored before OnCancelCommandExecuteChanged overwrites
        /// it at the end. The command and parameter come from the page, else the wizard, and the
        /// button content also falls back to the content captured at construction. Without a page,
        /// only the wizard's values apply.
        /// </summary>
        internal void UpdateCancelCommand()
        {
            if (Wizard.CurrentPage != null)
            {
                EnsureDefaultPresent(_defaultCanCancel, Wizard.CurrentPage.CanCancel);

                CancelCommand = Extensions.Wizard.GetCancelCommand(Wizard.CurrentPage) ?? Extensions.Wizard.GetCancelCommand(Wizard);
                CancelCommandParameter = Extensions.Wizard.GetCancelCommandParameter(Wizard.CurrentPage) ?? Extensions.Wizard.GetCancelCommandParameter(Wizard);
                Wizard.CancelButtonContent = Extensions.Wizard.GetCancelButtonContent(Wizard.CurrentPage) ?? Extensions.Wizard.GetCancelButtonContent(Wizard) ?? _defaultCancelButtonContent;
            }
            else
            {
                CancelCommand = Extensions.Wizard.GetCancelCommand(Wizard);
                CancelCommandParameter = Extensions.Wizard.GetCancelCommandParameter(Wizard);
                Wizard.CancelButtonContent = Extensions.Wizard.GetCancelButtonContent(Wizard) ?? _defaultCancelButtonContent;
            }

            // Reapplies the flag at once for the newly chosen command instead of waiting for its
            // CanExecuteChanged.
            OnCancelCommandExecuteChanged(Wizard, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the same selection order as UpdateCancelCommand, applied to the Help command, its
        /// parameter, the button content and the CanHelp flag.
        /// </summary>
        internal void UpdateHelpCommand()
        {
            if (Wizard.CurrentPage != null)
            {
                EnsureDefaultPresent(_defaultCanHelp, Wizard.CurrentPage.CanHelp);

                HelpCommand = Extensions.Wizard.GetHelpCommand(Wizard.CurrentPage) ?? Extensions.Wizard.GetHelpCommand(Wizard);
                HelpCommandParameter = Extensions.Wizard.GetHelpCommandParameter(Wizard.CurrentPage) ?? Extensions.Wizard.GetHelpCommandParameter(Wizard);
                // For example, when neither the page nor the wizard sets help content, the button
                // keeps the content the wizard had when this behaviour was built.
                Wizard.HelpButtonContent = Extensions.Wizard.GetHelpButtonContent(Wizard.CurrentPage) ?? Extensions.Wizard.GetHelpButtonContent(Wizard) ?? _defaultHelpButtonContent;
            }
            else
            {
                HelpCommand = Extensions.Wizard.GetHelpCommand(Wizard);
                HelpCommandParameter = Extensions.Wizard.GetHelpCommandParameter(Wizard);
                Wizard.HelpButtonContent = Extensions.Wizard.GetHelpButtonContent(Wizard) ?? _defaultHelpButtonContent;
            }

            OnHelpCommandExecuteChanged(Wizard, EventArgs.Empty);
        }

        internal void UpdateFinishCommand()
        {
            if (Wizard.CurrentPage != null)
            {
                EnsureDefaultPresent(_defaultCanFinish, Wizard.CurrentPage.CanFinish);

                FinishCommand = Extensions.Wizard.GetFinishCommand(Wizard.CurrentPage) ?? Extensions.Wizard.GetFinishCommand(Wizard);
                FinishCommandParameter = Extensions.Wizard.GetFinishCommandParameter(Wizard.CurrentPage) ?? Extensions.Wizard.GetFinishCommandParameter(Wizard);
                Wizard.FinishButtonContent = Extensions.Wizard.GetFinishButtonContent(Wizard.CurrentPage) ?? Extensions.Wizard.GetFinishButtonContent(Wizard) ?? _defaultFinishButtonContent;
            }
            else
            {
                FinishCommand = Extensions.Wizard.GetFinishCommand(Wizard);
                FinishCommandParameter = Extensions.Wizard.GetFinishCommandParameter(Wizard);
                Wizard.FinishButtonContent = Extensions.Wizard.GetFinishButtonContent(Wizard) ?? _defaultFinishButtonContent;
            }

            OnFinishCommandExecuteChanged(Wizard, EventArgs.Empty);
        }

        /// <summary>
        /// The Previous command pairs with the wizard's Back button content and its
        /// CanSelectPreviousPage flag.
        /// </summary>
        internal void UpdatePreviousCommand()
        {
            if (Wizard.CurrentPage != null)
            {
                EnsureDefaultPresent(_defaultCanSelectPrevious, Wizard.CurrentPage.CanSelectPreviousPage);

                PreviousCommand = Extensions.Wizard.GetPreviousCommand(Wizard.CurrentPage) ?? Extensions.Wizard.GetPreviousCommand(Wizard);
                PreviousCommandParameter = Extensions.Wizard.GetPreviousCommandParameter(Wizard.CurrentPage) ?? Extensions.Wizard.GetPreviousCommandParameter(Wizard);
                Wizard.BackButtonContent = Extensions.Wizard.GetBackButtonContent(Wizard.CurrentPage) ?? Extensions.Wizard.GetBackButtonContent(Wizard) ?? _defaultBackButtonContent;
            }
            else
            {
                PreviousCommand = Extensions.Wizard.GetPreviousCommand(Wizard);
                PreviousCommandParameter = Extensions.Wizard.GetPreviousCommandParameter(Wizard);
                Wizard.BackButtonContent = Extensions.Wizard.GetBackButtonContent(Wizard) ?? _defaultBackButtonContent;
            }

            OnPreviousCommandExecuteChanged(Wizard, EventArgs.Empty);
        }

        internal void UpdateNextCommand()
        {
            if (Wizard.CurrentPage != null)
            {
                // The page's CanSelectNextPage recorded here is what the Next button falls back to
                // whenever no Next command is found for that page.
                EnsureDefaultPresent(_defaultCanSelectNext, Wizard.CurrentPage.CanSelectNextPage);

                NextCommand = Extensions.Wizard.GetNextCommand(Wizard.CurrentPage) ?? Extensions.Wizard.GetNextCommand(Wizard);
                NextCommandParameter = Extensions.Wizard.GetNextCommandParameter(Wizard.CurrentPage) ?? Extensions.Wizard.GetNextCommandParameter(Wizard);
                Wizard.NextButtonContent = Extensions.Wizard.GetNextButtonContent(Wizard.CurrentPage) ?? Extensions.Wizard.GetNextButtonContent(Wizard) ?? _defaultNextButtonContent;
            }
            else
            {
                NextCommand = Extensions.Wizard.GetNextCommand(Wizard);
                NextCommandParameter = Extensions.Wizard.GetNextCommandParameter(Wizard);
                Wizard.NextButtonContent = Extensions.Wizard.GetNextButtonContent(Wizard) ?? _defaultNextButtonContent;
            }

            OnNextCommandExecuteChanged(Wizard, EventArgs.Empty);
        }

        /// <summary>
        /// Chooses the command that OnPageChanged runs after every page change; there is no button
        /// or flag for it, so nothing is recomputed.
        /// </summary>
        internal void UpdateInitialiseCommand()
        {
            if (Wizard.CurrentPage != null)
            {
                InitialiseCommand = Extensions.Wizard.GetInitialiseCommand(Wizard.CurrentPage) ?? Extensions.Wizard.GetInitialiseCommand(Wizard);
                InitialiseCommandParameter = Extensions.Wizard.GetInitialiseCommandParameter(Wizard.CurrentPage) ?? Extensions.Wizard.GetInitialiseCommandParameter(Wizard);
            }
            else
            {
                InitialiseCommand = Extensions.Wizard.GetInitialiseCommand(Wizard);
                InitialiseCommandParameter = Extensions.Wizard.GetInitialiseCommandParameter(Wizard);
            }
        }

        /// <summary>
        /// A null page setting inherits the wizard's. For example, a null page and a true wizard
        /// give true, while a false page overrides a true wizard.
        /// </summary>
        internal void UpdateAutomaticNavigation()
        {
            if (Wizard.CurrentPage != null)
                DisableAutomaticNavigation = Extensions.Wizard.GetDisableAutomaticNavigation(Wizard.CurrentPage) ?? Extensions.Wizard.GetDisableAutomaticNavigation(Wizard);
            else
                DisableAutomaticNavigation = Extensions.Wizard.GetDisableAutomaticNavigation(Wizard);
        }

        /// <summary>
        /// Records a page's default only the first time the page is seen, so flags this behaviour
        /// later writes onto the page never replace it. A null page flag takes the wizard's
        /// captured value; for example, if the wizard began with CanFinish false, a page with
        /// CanFinish null gets the default false.
        /// </summary>
        private void EnsureDefaultPresent(IDictionary<object, bool> defaultCanExecute, bool? currentCanExecute)
        {
            if (Wizard.CurrentPage != null && !defaultCanExecute.ContainsKey(Wizard.CurrentPage))
                defaultCanExecute[Wizard.CurrentPage] = currentCanExecute ?? defaultCanExecute[Wizard];
        }

        /// <summary>
        /// An assigned command decides by CanExecute with its parameter; otherwise the stored
        /// default for the current page is used, or the wizard's entry when no page is current.
        /// </summary>
        private bool CanExecuteCommand(ICommand command, object commandParameter, IDictionary<object, bool> defaultCanExecute, bool? currentCanExecute)
        {
            if (command != null)
                return command.CanExecute(commandParameter);

            EnsureDefaultPresent(defaultCanExecute, currentCanExecute);

            // The key looked up is always present: the page's comes from the call above and the
            // wizard's from the constructor, so the false a failed lookup would leave is not
            // reached.
            defaultCanExecute.TryGetValue(Wizard.CurrentPage ?? (object)Wizard, out var canExecute);

            return canExecute;
        }

        /// <summary>
        /// Writes the result onto both the wizard and the current page, skipping each write when
        /// the value already matches so unchanged values are not set again; the other four handlers
        /// do the same for their own flags.
        /// </summary>
        private void OnHelpCommandExecuteChanged(object sender, EventArgs e)
        {
            var canExecute = CanExecuteCommand(HelpCommand, HelpCommandParameter, _defaultCanHelp, Wizard.CurrentPage?.CanHelp);

            if (Wizard.CanHelp != canExecute)
                Wizard.CanHelp = canExecute;

            // Writing the page flag here is why EnsureDefaultPresent must record the page's value
            // before the first recompute.
            if (Wizard.CurrentPage != null && Wizard.CurrentPage.CanHelp != canExecute)
                Wizard.CurrentPage.CanHelp = canExecute;
        }

        private void OnCancelCommandExecuteChanged(object sender, EventArgs e)
        {
            var canExecute = CanExecuteCommand(CancelCommand, CancelCommandParameter, _defaultCanCancel, Wizard.CurrentPage?.CanCancel);

            if (Wizard.CanCancel != canExecute)
                Wizard.CanCancel = canExecute;

            if (Wizard.CurrentPage != null && Wizard.CurrentPage.CanCancel != canExecute)
                Wizard.CurrentPage.CanCancel = canExecute;
        }

        private void OnFinishCommandExecuteChanged(object sender, EventArgs e)
        {
            var canExecute = CanExecuteCommand(FinishCommand, FinishCommandParameter, _defaultCanFinish, Wizard.CurrentPage?.CanFinish);

            if (Wizard.CanFinish != canExecute)
                Wizard.CanFinish = canExecute;

            if (Wizard.CurrentPage != null && Wizard.CurrentPage.CanFinish != canExecute)
                Wizard.CurrentPage.CanFinish = canExecute;
        }

        private void OnPreviousCommandExecuteChanged(object sender, EventArgs e)
        {
            var canExecute = CanExecuteCommand(PreviousCommand, PreviousCommandParameter, _defaultCanSelectPrevious, Wizard.CurrentPage?.CanSelectPreviousPage);

            if (Wizard.CanSelectPreviousPage != canExecute)
                Wizard.CanSelectPreviousPage = canExecute;

            if (Wizard.CurrentPage != null && Wizard.CurrentPage.CanSelectPreviousPage != canExecute)
                Wizard.CurrentPage.CanSelectPreviousPage = canExecute;
        }

        private void OnNextCommandExecuteChanged(object sender, EventArgs e)
        {
            // If the page later has no Next command, the flag reverts to the page's recorded
            // default rather than to this computed value.
            var canExecute = CanExecuteCommand(NextCommand, NextCommandParameter, _defaultCanSelectNext, Wizard.CurrentPage?.CanSelectNextPage);

            if (Wizard.CanSelectNextPage != canExecute)
                Wizard.CanSelectNextPage = canExecute;

            if (Wizard.CurrentPage != null && Wizard.CurrentPage.CanSelectNextPage != canExecute)
                Wizard.CurrentPage.CanSelectNextPage = canExecute;
        }
    }
}
