using System.Windows;

namespace CalriTia.Presentation.Dialogs;

public class DialogRetry : Window
{
    public DialogRetry(string message) => throw new NotImplementedException("#3");
}

public class DialogSettings : Window
{
    public enum RESULT { SAVE, BACK }
    public RESULT Result => throw new NotImplementedException("#3");
}
