/*
 * Drives the main frontend window. It ties the table list view model to launching and supervising
 * an external player process, and to keyboard, gamepad, global hotkey and tray input. Loaded
 * builds the services, registers the screenshot hotkey, applies the configured fullscreen mode and
 * starts gamepad polling. Keys and gamepad buttons both resolve to an ActionId and run through
 * ExecuteAction, which calls the same handlers as the on-screen buttons. Play leaves fullscreen if
 * needed, snapshots the window, launches the selected table and watches the returned process; its
 * exit, the watcher's window-destroyed event or the RETURN button each stop the process if it
 * still runs and restore the window. _lastVpProcess decides whether input is taken and what the
 * exit button does, and four media buttons share one toggle state in which at most one is on and
 * owns a borderless image or video window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Interop;
using VpFrontend.App.Models;
using VpFrontend.App.ViewModels;
using VpFrontend.App.Helpers;
using VpFrontend.Core.Services;
using VpFrontend.Core.Models;
using VpFrontend.Core.Win32;
using VpFrontend.Core.Launch;

using WinForms = System.Windows.Forms;

namespace VpFrontend.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Mapping invariant: Visual position Button1-4 in MainWindow.xaml = _btn1State-_btn4State semantics
        private readonly MainViewModel _viewModel;
        /// <summary>
        /// Created in the constructor, before Loaded, so the warning tip for a failed hotkey
        /// registration already has an icon to show from. Both ExitApplication and OnClosing
        /// dispose it.
        /// </summary>
        private WinForms.NotifyIcon? _notifyIcon;
        private HotkeyService? _hotkeyService;
        private ScreenshotService? _screenshotService;
        private ConfigService? _configService;
        /// <summary>
        /// Taken on every Play after leaving fullscreen and handed to RestoreWindow. It stays null
        /// until the first launch; the fallback restore then uses WindowState.Normal.
        /// </summary>
        private WindowRestoreSnapshot? _windowRestoreSnapshot;
        /// <summary>
        /// Set only when a launch returns a process and never reset to null, so every check of it
        /// also tests HasExited. It decides whether bound input is taken, what the exit button
        /// shows and what that button does.
        /// </summary>
        private Process? _lastVpProcess;
        private VpSessionWatcher? _sessionWatcher;
        private Win32WindowFinder? _windowFinder;
        private WindowRestoreHelper? _windowRestoreHelper;
        private VpExitProcedure? _exitProcedure;
        private VpxWindowOrdering? _vpxWindowOrdering;
        private InputBindingService? _inputBindingService;
        private GamepadInputService? _gamepadInputService;
        /// <summary>
        /// Runs on the UI dispatcher, so GamepadTimer_Tick can call view model methods and click
        /// handlers directly. It is stopped in OnClosing.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer? _gamepadTimer;
        private const int GamepadPollingIntervalMs = 33; // ~30 Hz
        
        // Fullscreen state tracking
        private WindowStyle _savedWindowStyle = WindowStyle.SingleBorderWindow;
        /// <summary>
        /// These fields are read back by ApplyFrontendFullscreen(false). The defaults describe a
        /// plain resizable window: WindowState defaults to Normal. The four position fields start
        /// at 0, which the restore path skips because a saved width or height of 0 fails its
        /// positive-size test.
        /// </summary>
        private ResizeMode _savedResizeMode = ResizeMode.CanResize;
        private WindowState _savedWindowState;
        private double _savedLeft;
        private double _savedTop;
        private double _savedWidth;
        private double _savedHeight;
        /// <summary>
        /// Set in PlayButton_Click when the window was borderless and maximized. The first
        /// RestoreWindow that reapplies fullscreen clears it.
        /// </summary>
        private bool _wasFullscreenBeforeLaunch;
        
        private const int VpxWindowDetectionMaxAttempts = 20;
        private const int VpxWindowDetectionDelayMs = 250;

        // Modal window references for video/image display
        private Window? _imageModalWindow;
        /// <summary>
        /// Each viewer field is non-null only while its window is open; CloseActiveViewer and the
        /// window's own Closed handler set it back to null. A new viewer opens only after
        /// ResetAllStatesExcept has closed both, so at most one is open.
        /// </summary>
        private Window? _videoModalWindow;

        // Button state variables - single source of truth for button toggle states
        private int _btn1State = 0;
        /// <summary>
        /// Each state is 0 (off) or 1 (on), and SetButtonState rejects anything else. HandleToggle
        /// keeps at most one of the four at 1.
        /// </summary>
        private int _btn2State = 0; // Only shows images, never video
        private int _btn3State = 0;
        private int _btn4State = 0;
        /// <summary>
        /// 0 means no media is shown; otherwise it holds 1 to 4. A viewer's Closed handler resets
        /// its button only while this still holds that id. A viewer closed by a click or Escape
        /// therefore leaves its toggle off, and the next press turns it on again.
        /// </summary>
        private int _activeButtonId = 0; // Which button is currently displaying media

        public MainWindow()
        {
            InitializeComponent();
            _viewModel = new MainViewModel();
            // The view model is the binding source for the list and preview. The window also reads
            // and writes it directly, for example SelectedTable and ShowFavoritesOnly.
            DataContext = _viewModel;

            // Subscribe to property changes to update UI
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Lets the view model bring a table into view without holding a reference to the list
            // box.
            _viewModel.ScrollIntoViewRequested += ViewModel_ScrollIntoViewRequested;

            // Initialize tray icon
            InitializeTrayIcon();

            // Register hotkey after window is loaded (in MainWindow_Loaded)
            Loaded += MainWindow_Loaded;
            
            // Handle image load failure for title logo graceful degradation
            TitleLogo.ImageFailed += TitleLogo_ImageFailed;
        }

        /// <summary>
        /// Scrolls the list to the requested entry. A null entry, or a list box that has not been
        /// created, is ignored.
        /// </summary>
        private void ViewModel_ScrollIntoViewRequested(object? sender, TableEntry? e)
        {
            if (TableListBox != null && e != null)
            {
                TableListBox.ScrollIntoView(e);
            }
        }

        /// <summary>
        /// Logs the exception so the cause is recorded even though the user only sees the text
        /// title. The swap to FallbackTitle lets startup continue without the image.
        /// </summary>
        private void TitleLogo_ImageFailed(object? sender, ExceptionRoutedEventArgs e)
        {
            // Title logo image failed to load - this is non-fatal
            // Hide the image element and show fallback TextBlock
            LogService.LogError("Title logo image failed to load, using fallback text title", e.ErrorException);
            TitleLogo.Visibility = Visibility.Collapsed;
            FallbackTitle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Service setup waits for Loaded because the window handle used for hotkey registration,
        /// and later for window ordering, exists by then. The launch mode is applied and input
        /// bindings start after the services. Focus is requested last at ApplicationIdle priority,
        /// so it runs after the layout and rendering work queued by the earlier steps.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize services
            _hotkeyService = new HotkeyService();
            _screenshotService = new ScreenshotService();
            _configService = new ConfigService();
            // The finder is shared with the session watcher, which is constructed with it and the
            // detection delay.
            _windowFinder = Win32WindowFinder.Create();
            _sessionWatcher = new VpSessionWatcher(_windowFinder, VpxWindowDetectionDelayMs);
            // Raised when the player window goes away while its process remains. The handler
            // restores the frontend and stops the process.
            _sessionWatcher.PlayerWindowDestroyed += SessionWatcher_PlayerWindowDestroyed;
            
            // Initialize VP process exit orchestration
            var win32Impl = new Win32Impl();
            // One Win32Impl instance backs restoring, exiting and window ordering, so all three go
            // through the same Win32 layer.
            _windowRestoreHelper = new WindowRestoreHelper(win32Impl);
            _exitProcedure = new VpExitProcedure(win32Impl);
            _vpxWindowOrdering = new VpxWindowOrdering(win32Impl);
            
            // Register hotkey using config (after window is loaded)
            var config = _configService.Load();
            // Handle is non-zero here because the window's HWND is created before Loaded. Register
            // takes it together with the hotkey from the config loaded just above.
            var currentWindow = new WindowInteropHelper(this);
            // The handler is attached even when registration fails, so a hotkey registered later
            // from Setup works. A failed registration is reported in the tray, and startup
            // continues without the hotkey.
            _hotkeyService.HotkeyPressed += HotkeyService_HotkeyPressed;
            if (!_hotkeyService.Register(currentWindow.Handle, config.Hotkey))
            {
                // Failed to register hotkey - show notification but continue
                _notifyIcon?.ShowBalloonTip(5000, "VP Frontend", 
                    "Failed to register screenshot hotkey. It may be in use by another application.", 
                    WinForms.ToolTipIcon.Warning);
            }

            // Only the exact string "Fullscreen" selects fullscreen; any other LaunchMode,
            // including null, takes the restore branch. On a first start that branch applies the
            // field defaults SingleBorderWindow, CanResize and Normal. It leaves position and size
            // alone because the saved width is still 0.
            ApplyFrontendFullscreen(config.LaunchMode == "Fullscreen");
            
            // Initialize input binding services
            InitializeInputBindingServices(config);

            // Ensure window is in proper state and focused
            Dispatcher.BeginInvoke(new Action(() => EnsureWindowActivationAndFocus()), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// A missing KeyBindings section falls back to KeyBindingsConfig.CreateDefault(). Any
        /// exception is logged and startup goes on, with keyboard or gamepad bindings unavailable
        /// for whatever step had not yet run when it failed.
        /// </summary>
        private void InitializeInputBindingServices(AppConfig config)
        {
            try
            {
                _inputBindingService = new InputBindingService(config.KeyBindings ?? KeyBindingsConfig.CreateDefault());
                _gamepadInputService = new GamepadInputService();
                
                // Subscribe to keyboard PreviewKeyDown
                this.PreviewKeyDown += MainWindow_PreviewKeyDown;
                
                // Start gamepad polling timer
                _gamepadTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = System.TimeSpan.FromMilliseconds(GamepadPollingIntervalMs)
                };
                _gamepadTimer.Tick += GamepadTimer_Tick;
                // The timer starts at once. Each tick is gated by ShouldProcessInput, so polling
                // continues while the player runs but its results are dropped.
                _gamepadTimer.Start();
                
                LogService.Log("Input binding services initialized successfully");
            }
            catch (System.Exception ex)
            {
                LogService.LogError("Failed to initialize input binding services", ex);
            }
        }

        /// <summary>
        /// Recovers from a minimized or hidden window, brings it to the foreground and gives
        /// RootGrid keyboard focus. Key presses then reach PreviewKeyDown without a click first;
        /// failures are only logged.
        /// </summary>
        private void EnsureWindowActivationAndFocus()
        {
            try
            {
                // Ensure window is not minimized
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                // Ensure window is visible
                if (!IsVisible)
                {
                    Show();
                }

                // Force activation and foreground
                Topmost = true;
                // Topmost is set only for the Activate call and cleared right after, so the
                // frontend does not stay above other windows such as the player.
                Activate();
                Topmost = false;

                // Set keyboard focus to window
                Focus();
                
                // Set focus to root grid
                RootGrid?.Focus();
                
                LogService.Log("Window activation and focus completed successfully");
            }
            catch (System.Exception ex)
            {
                LogService.LogError("Failed to ensure window activation and focus", ex);
            }
        }

        /// <summary>
        /// PreviewKeyDown tunnels, so the window sees each key before the focused control does.
        /// Keys are dropped when the window is inactive, when a player process is running, or when
        /// a text box or editable combo box has focus, so typing there is not taken as a command.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Check if we should process input
            if (!ShouldProcessInput())
            {
                return;
            }

            // Skip if focused on text input
            if (IsFocusedOnTextInput())
            {
                return;
            }

            // Try to resolve action from keyboard
            if (_inputBindingService?.TryResolveActionFromKey(e.Key, out var action) == true)
            {
                ExecuteAction(action);
                // Marking the key handled keeps the focused control, such as the list box, from
                // also acting on it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Polls once per tick and handles at most one reported button. Unlike the keyboard path it
        /// does not check for text focus, only ShouldProcessInput.
        /// </summary>
        private void GamepadTimer_Tick(object? sender, System.EventArgs e)
        {
            // Check if we should process input
            if (!ShouldProcessInput())
            {
                return;
            }

            // Poll gamepad input
            if (_gamepadInputService?.PollGamepadInput(out var button) == true)
            {
                if (_inputBindingService?.TryResolveActionFromGamepad(button, out var action) == true)
                {
                    ExecuteAction(action);
                }
            }
        }

        /// <summary>
        /// Gate for both input paths. While a player process is running, every bound key and
        /// gamepad button is dropped, so bound input never reaches the RETURN branch of
        /// ExitButton_Click.
        /// </summary>
        private bool ShouldProcessInput()
        {
            // Check window is active
            if (!IsActive)
            {
                return false;
            }

            // Check VPX is not running
            if (IsVpxRunning())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-editable ComboBox does not count as text input, so bindings still work while one
        /// has focus.
        /// </summary>
        private bool IsFocusedOnTextInput()
        {
            var focusedElement = Keyboard.FocusedElement;
            return focusedElement is TextBox || 
                   (focusedElement is ComboBox comboBox && comboBox.IsEditable);
        }

        /// <summary>
        /// Each action calls the same handler as the matching on-screen button, with this as sender
        /// and fresh RoutedEventArgs, so buttons and bindings behave alike. Actions not listed are
        /// ignored, and an exception from a handler is logged instead of reaching the caller.
        /// </summary>
        private void ExecuteAction(ActionId action)
        {
            try
            {
                switch (action)
                {
                    case ActionId.FrontendNavigateUp:
                        _viewModel.NavigateUp();
                        break;

                    case ActionId.FrontendNavigateDown:
                        _viewModel.NavigateDown();
                        break;

                    case ActionId.FrontendPlay:
                        PlayButton_Click(this, new RoutedEventArgs());
                        break;

                    case ActionId.FrontendMedia1:
                        Button1_Click(this, new RoutedEventArgs());
                        break;

                    case ActionId.FrontendMedia2:
                        Button2_Click(this, new RoutedEventArgs());
                        break;

                    case ActionId.FrontendMedia3:
                        Button3_Click(this, new RoutedEventArgs());
                        break;

                    case ActionId.FrontendMedia4:
                        Button4_Click(this, new RoutedEventArgs());
                        break;

                    case ActionId.FrontendFavorites:
                        FavoritesFilterButton_Click(this, new RoutedEventArgs());
                        break;

                    case ActionId.FrontendExit:
                        ExitButton_Click(this, new RoutedEventArgs());
                        break;
                }
            }
            catch (System.Exception ex)
            {
                LogService.LogError($"Error executing action {action}", ex);
            }
        }

        /// <summary>
        /// The tracked launch process is preferred; if it is missing or has exited, a running
        /// process matching the configured executables is searched for. A capture also needs
        /// LastLaunchedTablePath, so a process started outside this session leads to the No Game
        /// Running tip. A missing ScreenshotFormat defaults to png, and a null or blank path from
        /// CaptureAndSave is reported as a failure.
        /// </summary>
        private void HotkeyService_HotkeyPressed(object? sender, System.EventArgs e)
        {
            try
            {
                var config = _configService!.Load();
                var tableLauncher = _viewModel.GetTableLauncher();

                // Check if we have a valid process from table launch
                var process = tableLauncher.LastLaunchedProcess;
                if (process == null || process.HasExited)
                {
                    // Fallback: search for running VP process
                    process = _screenshotService!.FindRunningVpProcess(config.Executables);
                }

                if (process != null && !process.HasExited && 
                    !string.IsNullOrWhiteSpace(tableLauncher.LastLaunchedTablePath))
                {
                    var screenshotPath = _screenshotService!.CaptureAndSave(
                        process,
                        tableLauncher.LastLaunchedTablePath,
                        config.ScreenshotFormat ?? "png"
                    );

                    if (!string.IsNullOrWhiteSpace(screenshotPath))
                    {
                        // Show tray notification with path
                        _notifyIcon?.ShowBalloonTip(3000, "Screenshot Saved", 
                            $"Screenshot saved to:\n{screenshotPath}", 
                            WinForms.ToolTipIcon.Info);

                        // Refresh screenshot preview
                        RefreshScreenshotPreview();
                    }
                    else
                    {
                        _notifyIcon?.ShowBalloonTip(3000, "Screenshot Failed", 
                            "Could not capture screenshot. The window may not be visible or accessible.", 
                            WinForms.ToolTipIcon.Warning);
                    }
                }
                else
                {
                    // No VP process found or no table launched in this session
                    _notifyIcon?.ShowBalloonTip(3000, "No Game Running", 
                        "No Visual Pinball game is currently running or no table was launched from this session.", 
                        WinForms.ToolTipIcon.Info);
                }
            }
            catch (Exception ex)
            {
                _notifyIcon?.ShowBalloonTip(3000, "Screenshot Error", 
                    $"Error capturing screenshot: {ex.Message}", 
                    WinForms.ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Handles a player window that closed while its process kept running. Invoke waits for
        /// RestoreWindow on the UI thread before the process is stopped, and UpdateExitButtonText
        /// marshals itself, so the handler can run on any thread.
        /// </summary>
        private void SessionWatcher_PlayerWindowDestroyed(object? sender, System.EventArgs e)
        {
            try
            {
                LogService.Log("Player window destroyed but process still running - initiating shutdown");

                // Restore window on UI thread
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        RestoreWindow();
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError("Failed to restore window after player window destroyed", ex);
                    }
                });

                // Terminate the lingering VPX process
                if (_lastVpProcess != null && !_lastVpProcess.HasExited)
                {
                    // EnsureStopped gets the graceful timeout and VpExitStrategy.Both. Once the
                    // process ends, its Exited handler also runs and restores the window again.
                    VpProcessKiller.EnsureStopped(
                        new ProcessAdapter(_lastVpProcess),
                        VpProcessKiller.DefaultGracefulTimeout,
                        _exitProcedure!,
                        VpExitStrategy.Both);
                }

                UpdateExitButtonText();
            }
            catch (Exception ex)
            {
                LogService.LogError("Error in SessionWatcher_PlayerWindowDestroyed", ex);
            }
        }

        /// <summary>
        /// Builds the tray icon with Show and Exit menu items; double-clicking the icon also shows
        /// the window. Exit goes straight to ExitApplication, so unlike the on-screen button it
        /// does not check for a running player first.
        /// </summary>
        private void InitializeTrayIcon()
        {
            _notifyIcon = new WinForms.NotifyIcon
            {
                Icon = CreateSimpleIcon(),
                Visible = true,
                Text = "VP Frontend"
            };

            var contextMenu = new WinForms.ContextMenuStrip();
            contextMenu.Items.Add(new WinForms.ToolStripMenuItem("Show", null, (s, e) => ShowWindow()));
            contextMenu.Items.Add(new WinForms.ToolStripMenuItem("Exit", null, (s, e) => ExitApplication()));
            _notifyIcon.ContextMenuStrip = contextMenu;

            _notifyIcon.DoubleClick += (s, e) => ShowWindow();
        }

        /// <summary>
        /// Draws a 16 by 16 bitmap with a white outline spanning pixels 2 to 13 on each axis
        /// (origin 2 plus size 11), then wraps the HICON from GetHicon in an Icon.
        /// </summary>
        private System.Drawing.Icon CreateSimpleIcon()
        {
            // Create a simple 16x16 icon programmatically
            var bitmap = new System.Drawing.Bitmap(16, 16);
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.Clear(System.Drawing.Color.FromArgb(30, 127, 140)); // Theme blue
                graphics.DrawRectangle(System.Drawing.Pens.White, 2, 2, 11, 11);
            }
            return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
        }

        /// <summary>
        /// Show alone does not undo a minimize, so the state is set back to Normal before
        /// activating.
        /// </summary>
        private void ShowWindow()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Disposing the tray icon removes it from the notification area before the application
        /// shuts down.
        /// </summary>
        private void ExitApplication()
        {
            // Dispose services and close application
            _hotkeyService?.Dispose();
            _notifyIcon?.Dispose();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Stops the watcher first so it cannot raise PlayerWindowDestroyed while the process is
        /// being stopped. A running player is stopped even when the app closes, services are
        /// released afterwards, and the close is never cancelled here.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            LogService.Log("Window closing - shutting down application");

            // Stop watching for player window destruction
            _sessionWatcher?.StopWatching();
            
            // Check if VPX process is still running and terminate it
            if (_lastVpProcess != null)
            {
                try
                {
                    if (!_lastVpProcess.HasExited)
                    {
                        LogService.Log($"VP process still running (PID: {_lastVpProcess.Id}), attempting shutdown");

                        VpProcessKiller.EnsureStopped(
                            new ProcessAdapter(_lastVpProcess),
                            VpProcessKiller.DefaultGracefulTimeout,
                            _exitProcedure!,
                            VpExitStrategy.Both);
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogError("Error terminating VP process during app shutdown", ex);
                }
            }
            
            _hotkeyService?.Dispose();
            _notifyIcon?.Dispose();
            _sessionWatcher?.Dispose();
            _gamepadTimer?.Stop();
            
            base.OnClosing(e);
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // UI automatically updates via data binding
        }

        /// <summary>
        /// Launch sequence. It first detaches the old process's Exited handler and stops the
        /// watcher, so a late exit of the previous session cannot restore the window during the new
        /// one. It then leaves fullscreen, snapshots the window, launches, watches the new process
        /// and hands the foreground to the player.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Stop watching for any previous session
            if (_lastVpProcess != null)
            {
                try
                {
                    if (!_lastVpProcess.HasExited)
                    {
                        _lastVpProcess.Exited -= VpProcess_Exited;
                    }
                }
                catch
                {
                    // Ignore errors when unsubscribing from previous process
                }
            }
            _sessionWatcher?.StopWatching();

            // Capture fullscreen state before entering VPX so we can restore it when the frontend comes back.
            _wasFullscreenBeforeLaunch = WindowStyle == WindowStyle.None && WindowState == WindowState.Maximized;

            // Fullscreen is left before the snapshot is taken. The snapshot therefore records the
            // windowed state that RestoreWindow returns to before it reapplies fullscreen.
            if (_wasFullscreenBeforeLaunch)
            {
                LogService.Log("Launch: exiting fullscreen before VPX");
                // Use normal window mode so the frontend opens in a normal taskbar slot while VPX runs fullscreen.
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
                WindowState = WindowState.Normal;
            }

            // Snapshot current window state before minimizing (normal vs maximized must restore identically).
            _windowRestoreSnapshot = new WindowRestoreSnapshot(this);

            // Always use default startup routine (new VPX always starts playing)
            LogService.Log("Launch: calling default startup routine");
            // A null process means nothing was launched and the handler ends here; _lastVpProcess
            // then keeps the earlier process.
            var process = _viewModel.PlaySelectedTableAndGetProcess();
            // Everything below runs only for a launched process. The window ordering at the end
            // runs even when the process has already exited.
            if (process != null)
            {
                // Store process reference for later use (close VPX button, table settings screenshot)
                _lastVpProcess = process;
                
                // Update exit button text after VPX starts
                UpdateExitButtonText();
                
                // Subscribe to process exit event
                try
                {
                    if (!process.HasExited)
                    {
                        // Process.Exited fires only when EnableRaisingEvents is true. It is raised
                        // on a thread-pool thread, which is why VpProcess_Exited marshals its UI
                        // work.
                        process.EnableRaisingEvents = true;
                        process.Exited += VpProcess_Exited;
                        LogService.Log($"Subscribed to VP process exit event (PID: {process.Id})");
                        
                        // Start watching for player window destruction
                        // This detects when player window closes but process remains
                        _sessionWatcher?.StartWatching(process);
                    }
                    else
                    {
                        // Process already exited
                        LogService.Log("Process already exited, restoring window immediately");
                        // A process that ended before the subscription never raises Exited to this
                        // handler, so the window is restored here instead.
                        RestoreWindow();
                        UpdateExitButtonText();
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogError("Failed to subscribe to process exit event", ex);
                }
                
                // Send frontend to back and focus VPX window using shared helper
                SendFrontendToBackAndFocusVpx(process);
            }
        }

        /// <summary>
        /// Declared async void so it can start from the click handler without blocking it. The
        /// catch is needed because an exception escaping an async void method cannot be caught by
        /// the caller. Nothing is done without the ordering helper or a window handle.
        /// </summary>
        private async void SendFrontendToBackAndFocusVpx(Process vpProcess)
        {
            try
            {
                if (_vpxWindowOrdering == null)
                {
                    LogService.Log("Warning: VpxWindowOrdering not initialized, skipping Z-order management");
                    return;
                }

                LogService.Log($"Applying Z-order management for VPX process (PID: {vpProcess.Id})");

                // Get frontend window handle
                var frontendHwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                if (frontendHwnd == IntPtr.Zero)
                {
                    LogService.Log("Warning: Could not get frontend window handle for Z-order management");
                    return;
                }

                // Apply Z-order: push frontend to back and bring VPX to front
                await _vpxWindowOrdering.ApplyLaunchWindowOrderingAsync(vpProcess, frontendHwnd);
            }
            catch (Exception ex)
            {
                LogService.LogError("Error in SendFrontendToBackAndFocusVpx", ex);
            }
        }

        /// <summary>
        /// Opens SetupWindow modally with its own ConfigService. When it returns true, the config
        /// is reloaded through _configService to register the hotkey again, reapply the launch mode
        /// and update the bindings. The table list is reloaded after any accepted dialog.
        /// </summary>
        private void SetupButton_Click(object sender, RoutedEventArgs e)
        {
            var configService = new ConfigService();
            var config = configService.Load();
            var setupWindow = new SetupWindow(config, configService)
            {
                Owner = this
            };
            if (setupWindow.ShowDialog() == true)
            {
                // Re-register hotkey in case it changed
                if (_hotkeyService != null && _configService != null)
                {
                    var updatedConfig = _configService.Load();
                    var currentWindow = new WindowInteropHelper(this);
                    _hotkeyService.Register(currentWindow.Handle, updatedConfig.Hotkey);
                    ApplyFrontendFullscreen(updatedConfig.LaunchMode == "Fullscreen");

                    // Update input bindings
                    if (_inputBindingService != null && updatedConfig.KeyBindings != null)
                    {
                        // Bindings change only when the saved config has a KeyBindings section; a
                        // null section keeps the current ones.
                        _inputBindingService.UpdateConfig(updatedConfig.KeyBindings);
                    }
                }
                
                // Refresh table list
                _viewModel.LoadTables();
            }
        }

        /// <summary>
        /// The row's settings button carries its TableEntry as DataContext; any other sender is
        /// ignored.
        /// </summary>
        private void TableSettings_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var tableEntry = button?.DataContext as TableEntry;
            
            if (tableEntry != null)
            {
                var configService = new ConfigService();
                var config = configService.Load();
                var dialog = new TableSettingsDialog(tableEntry, config)
                {
                    Owner = this
                };
                
                // After OK, the media paths, launcher and favourite flag are read from tableEntry
                // and copied onto the config table with the same TablePath, then saved. If no
                // config table matches, nothing is saved, but the filter is still refreshed.
                if (dialog.ShowDialog() == true)
                {
                    // Save changes
                    var originalTable = config.Tables.FirstOrDefault(t => t.TablePath == tableEntry.TablePath);
                    if (originalTable != null)
                    {
                        originalTable.SnapImagePath = tableEntry.SnapImagePath;
                        originalTable.WheelImagePath = tableEntry.WheelImagePath;
                        originalTable.Button1ImagePath = tableEntry.Button1ImagePath;
                        originalTable.Button2ImagePath = tableEntry.Button2ImagePath;
                        originalTable.Button3ImagePath = tableEntry.Button3ImagePath;
                        originalTable.Button4VideoPath = tableEntry.Button4VideoPath;
                        originalTable.AlternativeLauncher = tableEntry.AlternativeLauncher;
                        originalTable.IsFavorite = tableEntry.IsFavorite;
                        configService.Save(config);
                    }
                    
                    // Refresh table list
                    _viewModel.RefreshFilter();
                    
                    // Update preview if this is the selected table
                    if (_viewModel.SelectedTable == tableEntry)
                    {
                        var selectedTable = _viewModel.SelectedTable;
                        // Assigning null and then the same entry produces two real changes of
                        // SelectedTable, where assigning the same object once might be treated as
                        // no change.
                        _viewModel.SelectedTable = null;
                        _viewModel.SelectedTable = selectedTable;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the view model flag; the FrontendFavorites binding goes through the same handler.
        /// </summary>
        private void FavoritesFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggle favorites filter
            _viewModel.ShowFavoritesOnly = !_viewModel.ShowFavoritesOnly;
        }

        /// <summary>
        /// Updates the exit button text based on whether VPX is running.
        /// </summary>
        private void UpdateExitButtonText()
        {
            try
            {
                // ExitButton is null until InitializeComponent has created it.
                if (ExitButton == null) return;

                // Handle cross-thread access
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(() => UpdateExitButtonText());
                    return;
                }

                // RETURN means the button will close the player and keep the frontend; EXIT means
                // it closes the application.
                if (IsVpxRunning())
                {
                    ExitButton.Content = "RETURN";
                }
                else
                {
                    ExitButton.Content = "EXIT";
                }
            }
            catch (Exception ex)
            {
                LogService.LogError("Error updating Exit button text", ex);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsVpxRunning())
            {
                // VPX is running - close it only and return to frontend
                CloseVpxOnly();
            }
            else
            {
                // No VPX running - exit the app
                ExitApplication();
            }
        }

        /// <summary>
        /// HasExited throws when the Process object has no associated process or can no longer be
        /// queried; such cases count as not running.
        /// </summary>
        private bool IsVpxRunning()
        {
            try
            {
                return _lastVpProcess != null && !_lastVpProcess.HasExited;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Restores the frontend before stopping the player, so the frontend is back even if
        /// stopping takes the full graceful timeout or fails. The watcher is stopped before the
        /// process ends so it does not report the window going away.
        /// </summary>
        private void CloseVpxOnly()
        {
            try
            {
                LogService.Log("CloseVpxOnly: Closing VPX and restoring frontend");

                // Restore frontend window first
                RestoreWindow();

                // Stop watching for player window destruction
                _sessionWatcher?.StopWatching();

                // Terminate VPX process
                if (_lastVpProcess != null && !_lastVpProcess.HasExited)
                {
                    LogService.Log($"Closing VPX process (PID: {_lastVpProcess.Id})");

                    VpProcessKiller.EnsureStopped(
                        new ProcessAdapter(_lastVpProcess),
                        VpProcessKiller.DefaultGracefulTimeout,
                        _exitProcedure!,
                        VpExitStrategy.Both);
                }

                UpdateExitButtonText();
                LogService.Log("CloseVpxOnly: Completed - frontend remains running");
            }
            catch (Exception ex)
            {
                LogService.LogError("Error in CloseVpxOnly", ex);
            }
        }

        private void RescanButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.LoadTables();
        }

        /// <summary>
        /// Runs on the thread that raises Process.Exited. It stops the watcher, stops the process
        /// if HasExited still reads false, and then uses Invoke to restore the window on the UI
        /// thread and wait for it. A null sender logs PID -1 and skips the stop step.
        /// </summary>
        private void VpProcess_Exited(object? sender, System.EventArgs e)
        {
            try
            {
                var process = sender as System.Diagnostics.Process;
                LogService.Log($"VP process exited event fired (PID: {process?.Id ?? -1})");

                // Stop watching for player window destruction
                _sessionWatcher?.StopWatching();
                
                // Proactively terminate the process if it still exists
                // This ensures cleanup even if the Exited event fired but process is still running
                if (process != null && !process.HasExited)
                {
                    LogService.Log($"Process {process.Id} exit event fired but process still running - forcing termination");

                    VpProcessKiller.EnsureStopped(
                        new ProcessAdapter(process),
                        VpProcessKiller.DefaultGracefulTimeout,
                        _exitProcedure!,
                        VpExitStrategy.Both);
                }

                // Restore window on UI thread
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        RestoreWindow();
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError("Failed to restore window on UI thread", ex);
                    }
                });
                
                // Update exit button text after process exits
                UpdateExitButtonText();
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to invoke window restoration on UI thread", ex);
            }
        }

        /// <summary>
        /// Uses the helper with the snapshot from Play, or, before Loaded has created the helper,
        /// shows the window with the snapshot's state or Normal. Fullscreen is reapplied only after
        /// the window is visible and windowed again. Unless the window is already fullscreen,
        /// ApplyFrontendFullscreen then saves that windowed state for a later switch back.
        /// </summary>
        private void RestoreWindow()
        {
            // Use helper for window restoration
            if (_windowRestoreHelper != null)
            {
                _windowRestoreHelper.RestoreWindow(this, _windowRestoreSnapshot, 10, 100);
            }
            else
            {
                // Fallback to basic restoration if helper not initialized
                Show();
                if (_windowRestoreSnapshot != null)
                {
                    WindowState = _windowRestoreSnapshot.WindowState;
                }
                else
                {
                    WindowState = WindowState.Normal; // Default to normal if no snapshot
                }
                
                Activate();
            }

            // Restore fullscreen look-and-feel if player was entered from fullscreen mode.
            if (_wasFullscreenBeforeLaunch)
            {
                LogService.Log("Exit: restoring fullscreen: true");
                ApplyFrontendFullscreen(true);
                // Cleared after one use, so the restore paths that can follow one session (Exited,
                // the watcher, RETURN) reapply fullscreen at most once.
                _wasFullscreenBeforeLaunch = false;
            }

            // Refresh selected table preview to update screenshot display
            RefreshScreenshotPreview();
            
            // Log window activation for debugging
            LogService.Log("Window activation completed");
        }


        /// <summary>
        /// Refreshes the selected table preview to update screenshot display after returning from VPX.
        /// </summary>
        private void RefreshScreenshotPreview()
        {
            // Errors are only logged, because this runs at the end of every restore and after each
            // saved screenshot.
            try
            {
                _viewModel.RefreshScreenshotPath();
            }
            catch (Exception ex)
            {
                LogService.LogError("Error refreshing screenshot preview", ex);
            }
        }
        // Button click handlers with toggle behavior
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            HandleToggle(1);
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            HandleToggle(2);
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            HandleToggle(3);
        }

        private void Button4_Click(object sender, RoutedEventArgs e)
        {
            HandleToggle(4);
        }

        /// <summary>
        /// Flips one button. Example: button 2 shows an image and 3 is pressed. Button 3 goes from
        /// 0 to 1, and ResetAllStatesExcept(3) closes button 2's viewer, whose Closed handler still
        /// sees _activeButtonId 2 and clears it. Button 3's media then opens and _activeButtonId
        /// becomes 3; pressing 3 again sets it to 0 and closes the viewer.
        /// </summary>
        private void HandleToggle(int buttonId)
        {
            int currentState = GetButtonState(buttonId);
            int newState = currentState == 0 ? 1 : 0;
            SetButtonState(buttonId, newState);

            if (newState == 1)
            {
                // Button turned ON - reset other buttons, show media
                ResetAllStatesExcept(buttonId);
                ShowMedia(buttonId);
                _activeButtonId = buttonId;
            }
            else
            {
                // Button turned OFF - hide media
                HideMedia();
                _activeButtonId = 0;
            }
        }
        /// <summary>
        /// Ids outside 1 to 4 throw ArgumentOutOfRangeException; the four Button handlers only pass
        /// 1 to 4.
        /// </summary>
        private int GetButtonState(int buttonId)
        {
            return buttonId switch
            {
                1 => _btn1State,
                2 => _btn2State,
                3 => _btn3State,
                4 => _btn4State,
                _ => throw new ArgumentOutOfRangeException(nameof(buttonId), buttonId, "Button ID must be between 1 and 4")
            };
        }
        private void SetButtonState(int buttonId, int state)
        {
            // Only 0 and 1 are valid states; anything else throws before any field changes.
            if (state != 0 && state != 1)
                throw new ArgumentOutOfRangeException(nameof(state), state, "State must be 0 (OFF) or 1 (ON)");
            switch (buttonId)
            {
                case 1:
                    _btn1State = state;
                    break;
                case 2:
                    _btn2State = state;
                    break;
                case 3:
                    _btn3State = state;
                    break;
                case 4:
                    _btn4State = state;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(buttonId), buttonId, "Button ID must be between 1 and 4");
            }
        }
        /// <summary>
        /// Viewers are closed before the states change, so their Closed handlers still see the
        /// previous _activeButtonId. The chosen button's own state stays as HandleToggle set it.
        /// </summary>
        private void ResetAllStatesExcept(int buttonId)
        {
            // Close any active modal before resetting states
            CloseActiveViewer();

            if (buttonId != 1)
                _btn1State = 0;
            if (buttonId != 2)
                _btn2State = 0;
            if (buttonId != 3)
                _btn3State = 0;
            if (buttonId != 4)
                _btn4State = 0;
        }

        /// <summary>
        /// Closes any currently active image or video viewer.
        /// </summary>
        private void CloseActiveViewer()
        {
            if (_imageModalWindow != null)
            {
                _imageModalWindow.Close();
                // Close also runs the window's Closed handler, which sets the same field to null;
                // setting it here as well keeps the field null either way.
                _imageModalWindow = null;
            }
            
            if (_videoModalWindow != null)
            {
                _videoModalWindow.Close();
                _videoModalWindow = null;
            }
        }
        /// <summary>
        /// Buttons 1 to 3 open an image viewer and button 4 a video viewer; any other id shows
        /// nothing.
        /// </summary>
        private void ShowMedia(int buttonId)
        {
            if (buttonId >= 1 && buttonId <= 3)
            {
                // Image media
                ShowButtonImage(buttonId);
            }
            else if (buttonId == 4)
            {
                // Video media (only for Button 4)
                ShowButtonVideo(buttonId);
            }
        }
        private void HideMedia()
        {
            CloseActiveViewer();
        }

        /// <summary>
        /// Reads the selected table's image path for buttons 1 to 3. With no selected table, a
        /// blank path or a missing file, the toggle is cleared without a message, unlike the video
        /// path, which sets StatusMessage.
        /// </summary>
        private void ShowButtonImage(int buttonNumber)
        {
            string? imagePath = null;
            if (_viewModel.SelectedTable != null)
            {
                imagePath = buttonNumber switch
                {
                    1 => _viewModel.SelectedTable.Button1ImagePath,
                    2 => _viewModel.SelectedTable.Button2ImagePath,
                    3 => _viewModel.SelectedTable.Button3ImagePath,
                    _ => null
                };
            }

            if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
            {
                // No image available, clear the toggle
                SetButtonState(buttonNumber, 0);
                _activeButtonId = 0;
                return;
            }

            // Create modal window with image
            _imageModalWindow = new Window
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Width = 800,
                Height = 600,
                Background = Brushes.Black,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                SizeToContent = SizeToContent.Manual
            };

            // new Uri(imagePath) needs an absolute file path; a relative path throws
            // UriFormatException here.
            var image = new Image
            {
                Source = new BitmapImage(new Uri(imagePath)),
                Stretch = Stretch.Uniform, // Maintains aspect ratio
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            _imageModalWindow.Content = image;
            
            // Close handlers
            _imageModalWindow.Closed += (s, e) =>
            {
                // Runs however the viewer closes: a click, Escape, a forwarded media key or
                // CloseActiveViewer. The toggle is reset only if this button is still the active
                // one.
                _imageModalWindow = null;
                // Reset toggle state when window closes
                if (_activeButtonId == buttonNumber)
                {
                    SetButtonState(buttonNumber, 0);
                    _activeButtonId = 0;
                }
            };

            // Any mouse button closes the viewer.
            _imageModalWindow.MouseDown += (s, e) => _imageModalWindow.Close();
            // The viewer is a separate topmost window that takes keyboard focus, so the main
            // window's PreviewKeyDown does not receive these keys. Escape closes it and the four
            // media actions are forwarded: the same media key turns the viewer off, and another
            // one switches to that button. Other bindings are ignored while it is open.
            _imageModalWindow.KeyDown += (s, e) => 
            {
                if (e.Key == Key.Escape)
                {
                    _imageModalWindow.Close();
                    return;
                }
                
                // Allow other frontend buttons to be pressed
                if (_inputBindingService?.TryResolveActionFromKey(e.Key, out var action) == true)
                {
                    if (action == ActionId.FrontendMedia1 || action == ActionId.FrontendMedia2 || 
                        action == ActionId.FrontendMedia3 || action == ActionId.FrontendMedia4)
                    {
                        ExecuteAction(action);
                        e.Handled = true;
                    }
                }
            };

            // Show rather than ShowDialog, so the main window keeps running and the viewer can be
            // replaced or closed from it.
            _imageModalWindow.Show();
        }

        /// <summary>
        /// Follows the image viewer flow for the button 4 video; a missing video also sets a status
        /// message for the user.
        /// </summary>
        private void ShowButtonVideo(int buttonNumber)
        {
            string? videoPath = null;
            
            if (_viewModel.SelectedTable != null)
            {
                if (buttonNumber == 4)
                {
                    videoPath = _viewModel.SelectedTable.Button4VideoPath;
                }
            }

            if (string.IsNullOrWhiteSpace(videoPath) || !File.Exists(videoPath))
            {
                // No video available, clear the toggle
                SetButtonState(buttonNumber, 0);
                _activeButtonId = 0;
                _viewModel.StatusMessage = "No video available for this table";
                return;
            }

            // Create modal window with video
            _videoModalWindow = new Window
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Width = 800,
                Height = 600,
                Background = Brushes.Black,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                SizeToContent = SizeToContent.Manual
            };

            // LoadedBehavior Manual is needed for the Play calls below to take effect;
            // UnloadedBehavior Close releases the media when the element unloads.
            var mediaElement = new MediaElement
            {
                Source = new Uri(videoPath),
                LoadedBehavior = MediaState.Manual,
                UnloadedBehavior = MediaState.Close,
                Stretch = Stretch.Uniform, // Maintains aspect ratio
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Auto-play when loaded
            mediaElement.Loaded += (s, e) => mediaElement.Play();
            
            // Loop video
            mediaElement.MediaEnded += (s, e) =>
            {
                // At the end of the video the position goes back to zero and playback starts
                // again, so it loops until the viewer closes.
                mediaElement.Position = TimeSpan.Zero;
                mediaElement.Play();
            };

            _videoModalWindow.Content = mediaElement;
            
            // Close handlers
            _videoModalWindow.Closed += (s, e) =>
            {
                // Stopping and closing the element releases the video file and playback resources
                // when the viewer closes.
                mediaElement.Stop();
                mediaElement.Close();
                _videoModalWindow = null;
                // Reset toggle state when window closes
                if (_activeButtonId == buttonNumber)
                {
                    SetButtonState(buttonNumber, 0);
                    _activeButtonId = 0;
                }
            };

            _videoModalWindow.MouseDown += (s, e) => _videoModalWindow.Close();
            // Same key handling as the image viewer: Escape closes it, and only media actions are
            // forwarded.
            _videoModalWindow.KeyDown += (s, e) => 
            {
                if (e.Key == Key.Escape)
                {
                    _videoModalWindow.Close();
                    return;
                }
                
                // Allow other frontend buttons to be pressed
                if (_inputBindingService?.TryResolveActionFromKey(e.Key, out var action) == true)
                {
                    if (action == ActionId.FrontendMedia1 || action == ActionId.FrontendMedia2 || 
                        action == ActionId.FrontendMedia3 || action == ActionId.FrontendMedia4)
                    {
                        ExecuteAction(action);
                        e.Handled = true;
                    }
                }
            };

            _videoModalWindow.Show();
        }

        /// <summary>
        /// Entering fullscreen saves the current style, resize mode and state. The position and
        /// size are saved only when none of them is NaN, otherwise the earlier values are kept.
        /// When the window is fullscreen already, the state saved on entering it is kept.
        /// </summary>
        private void ApplyFrontendFullscreen(bool isFullscreen)
        {
            if (isFullscreen)
            {
                // Already borderless and maximized: returning here keeps the values saved on entry
                // instead of overwriting them with the fullscreen ones.
                if (WindowStyle == WindowStyle.None && WindowState == WindowState.Maximized)
                    return;

                // Save current window state for restoration
                _savedWindowStyle = WindowStyle;
                _savedResizeMode = ResizeMode;
                _savedWindowState = WindowState;
                
                // Save position and size for restoration
                if (!double.IsNaN(Left) && !double.IsNaN(Top) && !double.IsNaN(Width) && !double.IsNaN(Height))
                {
                    // Width and Height are NaN when never set explicitly, and Left and Top can be
                    // NaN before the window is placed; in that case the earlier saved values stay.
                    _savedLeft = Left;
                    _savedTop = Top;
                    _savedWidth = Width;
                    _savedHeight = Height;
                }
                
                // Enter fullscreen mode
                WindowStyle = WindowStyle.None;
                // Style None and NoResize are set before Maximized, so the maximized window has no
                // border or title bar.
                ResizeMode = ResizeMode.NoResize;
                WindowState = WindowState.Maximized;
            }
            else
            {
                // Restore previous window state
                WindowStyle = _savedWindowStyle;
                ResizeMode = _savedResizeMode;
                WindowState = _savedWindowState;
                
                // Restore position and size if they were saved
                if (!double.IsNaN(_savedLeft) && !double.IsNaN(_savedTop) && 
                    !double.IsNaN(_savedWidth) && !double.IsNaN(_savedHeight) &&
                    _savedWidth > 0 && _savedHeight > 0)
                {
                    // Position is restored only with a positive saved size. Example: a window that
                    // has never entered fullscreen has all four fields at 0, so Width 0 fails the
                    // check and the window keeps its place.
                    Left = _savedLeft;
                    Top = _savedTop;
                    Width = _savedWidth;
                    Height = _savedHeight;
                }
            }
        }
    }
}
