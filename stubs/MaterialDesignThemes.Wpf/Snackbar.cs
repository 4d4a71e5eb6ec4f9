// Stand-in for the MaterialDesignThemes package (not served here): only the members CalriTia uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf;

/// <summary>Shows one message at a time, each for a few seconds, in the order enqueued.</summary>
public class SnackbarMessageQueue
{
    internal sealed record Message(object Content, object? ActionContent, Action? ActionHandler);

    private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(3);

    private readonly Queue<Message> _pending = new();
    private readonly Dispatcher _dispatcher;
    private readonly DispatcherTimer _timer;

    public SnackbarMessageQueue()
    {
        _dispatcher = Dispatcher.CurrentDispatcher;
        // The timer runs on whatever the pointer does; the library's queue holds a message while
        // the mouse is over its Snackbar.
        _timer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher) { Interval = ShowTime };
        _timer.Tick += (_, _) => ShowNext();
    }

    /// <summary>When true, a message equal to the one showing or one already queued is dropped.</summary>
    public bool DiscardDuplicates { get; set; }

    /// <summary>The message showing now, or null.</summary>
    internal Message? Current { get; private set; }

    /// <summary>Raised on the queue's dispatcher whenever Current changes.</summary>
    internal event EventHandler? CurrentChanged;

    public void Enqueue(object content) => Enqueue(content, null, null);

    public void Enqueue(object content, object? actionContent, Action? actionHandler)
    {
        ArgumentNullException.ThrowIfNull(content);
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(() => Enqueue(content, actionContent, actionHandler));
            return;
        }

        var message = new Message(content, actionContent, actionHandler);
        if (DiscardDuplicates && (SameText(Current, message) || _pending.Any(m => SameText(m, message))))
            return;

        _pending.Enqueue(message);
        if (Current == null) ShowNext();
    }

    /// <summary>Hides the current message and runs its action.</summary>
    internal void RunAction()
    {
        var message = Current;
        ShowNext();
        message?.ActionHandler?.Invoke();
    }

    private void ShowNext()
    {
        _timer.Stop();
        Current = _pending.Count > 0 ? _pending.Dequeue() : null;
        if (Current != null) _timer.Start();
        CurrentChanged?.Invoke(this, EventArgs.Empty);
    }

    private static bool SameText(Message? a, Message b) =>
        a != null && Equals(a.Content, b.Content) && Equals(a.ActionContent, b.ActionContent);
}

/// <summary>XAML <c>{materialDesign:MessageQueue}</c>: a new SnackbarMessageQueue.</summary>
public class MessageQueueExtension : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
}

/// <summary>A bar at the bottom showing the queue's current message, with an optional action button.</summary>
public class Snackbar : Control
{
    public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
        nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
        new PropertyMetadata(null, OnMessageQueueChanged));

    private const string MessageName = "PART_Message";
    private const string ActionName = "PART_Action";

    private ContentPresenter? _message;
    private Button? _action;

    static Snackbar()
    {
        var action = new FrameworkElementFactory(typeof(Button), ActionName);
        action.SetValue(DockPanel.DockProperty, Dock.Right);
        action.SetValue(MarginProperty, new Thickness(16, 0, 0, 0));
        action.SetValue(PaddingProperty, new Thickness(8, 4, 8, 4));
        action.SetValue(BackgroundProperty, Brushes.Transparent);
        action.SetValue(ForegroundProperty, Brushes.LightSkyBlue);
        action.SetValue(BorderThicknessProperty, new Thickness(0));

        var message = new FrameworkElementFactory(typeof(ContentPresenter), MessageName);
        message.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var panel = new FrameworkElementFactory(typeof(DockPanel));
        panel.AppendChild(action);
        panel.AppendChild(message);

        var bar = new FrameworkElementFactory(typeof(Border));
        bar.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)));
        bar.SetValue(Border.PaddingProperty, new Thickness(16, 8, 8, 8));
        bar.SetValue(MinHeightProperty, 48.0);
        bar.SetValue(TextElement.ForegroundProperty, Brushes.White);
        bar.AppendChild(panel);

        DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        TemplateProperty.OverrideMetadata(typeof(Snackbar),
            new FrameworkPropertyMetadata(new ControlTemplate(typeof(Snackbar)) { VisualTree = bar }));
        VerticalAlignmentProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(VerticalAlignment.Bottom));
        VisibilityProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(Visibility.Collapsed));
    }

    public SnackbarMessageQueue? MessageQueue
    {
        get => (SnackbarMessageQueue?)GetValue(MessageQueueProperty);
        set => SetValue(MessageQueueProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _message = GetTemplateChild(MessageName) as ContentPresenter;
        _action = GetTemplateChild(ActionName) as Button;
        if (_action != null) _action.Click += (_, _) => MessageQueue?.RunAction();
        ShowCurrent();
    }

    private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var snackbar = (Snackbar)d;
        if (e.OldValue is SnackbarMessageQueue oldQueue) oldQueue.CurrentChanged -= snackbar.OnCurrentChanged;
        if (e.NewValue is SnackbarMessageQueue newQueue) newQueue.CurrentChanged += snackbar.OnCurrentChanged;
        snackbar.ShowCurrent();
    }

    private void OnCurrentChanged(object? sender, EventArgs e) => ShowCurrent();

    private void ShowCurrent()
    {
        var current = MessageQueue?.Current;
        if (current == null)
        {
            Visibility = Visibility.Collapsed;
            return;
        }

        // The bar appears and vanishes at once through Visibility; the library's Snackbar slides
        // it in and out.
        Visibility = Visibility.Visible;
        ApplyTemplate();
        if (_message != null) _message.Content = current.Content;
        if (_action != null)
        {
            _action.Content = current.ActionContent;
            _action.Visibility = current.ActionContent != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
