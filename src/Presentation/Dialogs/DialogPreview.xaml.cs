/*
 * Shows an image file in a modal window, lets the user rotate that file in place or save a copy,
 * and reports back through Result when the window closes. Window_Loaded makes the first LoadFile
 * call, and each successful rotation rewrites the file and calls LoadFile again to redisplay it.
 * Rotate clicks set invalidated, which Window_Closing copies into Result along with the path and
 * isLocal, so callers should read Result only after the dialog closes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static CalriTia.App;
using static CalriTia.Utils;
using static CalriTia.Properties.Resources;
using System.ComponentModel;
using CalriTia.Presentation.Ui;

namespace CalriTia.Presentation.Dialogs;

public partial class DialogPreview : Window
{
    private readonly App app = Instance;
    private readonly string filePath;
    private readonly bool isLocal;
    private BitmapImage? bitmap;
    private bool invalidated;
    /// <summary>
    /// Filled only in Window_Closing, so it holds default values until the window has closed.
    /// </summary>
    public ResultValue Result;

    /// <summary>
    /// Initializes a new instance of the <see cref="DialogPreview"/> class.
    /// </summary>
    public DialogPreview(string filePath, bool isLocal)
    {
        InitializeComponent();
        this.filePath = filePath;
        this.isLocal = isLocal;

        TextMessage.Visibility = Visibility.Collapsed;
    }

    private void LoadFile()
    {
        bitmap = LoadBitmap(filePath);
        // On a failed load, the formatted error with the path replaces the image and the rotate
        // buttons are hidden.
        if (bitmap == null)
        {
            TextMessage.Text = string.Format(dialog_preview_file_error_detailed, filePath);
            TextMessage.Visibility = Visibility.Visible;
            ImagePreview.Visibility = Visibility.Collapsed;
            ButtonRotateLeft.Visibility = ButtonRotateRight.Visibility = Visibility.Hidden;
            return;
        }

        ImagePreview.Source = bitmap;

        // Frozen after it is assigned as the source, so the bitmap stays read-only for the rest of
        // its use.
        bitmap.Freeze();

        TextMessage.Visibility = Visibility.Collapsed;
        ImagePreview.Visibility = Visibility.Visible;

        ButtonRotateLeft.Visibility = ButtonRotateRight.Visibility = Visibility.Visible;
    }

    private void Button_Save_Click(object sender, RoutedEventArgs e)
    {
        var path = Path.GetFileName(filePath);
        var file = GetSaveFileDialog(dialog_preview_photo_file_filter, path);
        // A null result means the save dialog was cancelled, so nothing is copied.
        if (file == null) return;

        if (!FileCopy(filePath, file))
        {
            app.ShowDialogAlert(dialog_preview_file_save_error);
        }
    }

    private void Button_Close_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window, which runs Window_Closing and fills Result.
        DialogResult = true;
    }

    private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;

        DialogResult = true;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        bitmap = null;

        Result = new ResultValue
        {
            FilePath = filePath,
            IsLocal = isLocal,
            Invalidated = invalidated
        };
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadFile();
    }

    private void ButtonRotateLeft_Click(object sender, RoutedEventArgs e)
    {
        if (RotateImage(filePath, -90)) LoadFile();

        // Set whether or not the rotation succeeded, so any rotate click marks the file as changed
        // in Result.
        invalidated = true;
    }

    private void ButtonRotateRight_Click(object sender, RoutedEventArgs e)
    {
        if (RotateImage(filePath, 90)) LoadFile();

        invalidated = true;
    }

    #region Nested Types

    public struct ResultValue
    {
        public string FilePath;
        public bool IsLocal;
        public bool Invalidated;
    }

    #endregion
}
