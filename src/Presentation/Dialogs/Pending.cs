using System.Windows;
using static CalriTia.Presentation.Views.ViewPersonTemplates;

namespace CalriTia.Presentation.Dialogs;

public class DialogTemplateNew : Window
{
    public class ResultValue { public string ShortName; public string FullName; public string FilePath; }
    public ResultValue? Result => throw new NotImplementedException("#5");
}

public class DialogTemplateRow : Window
{
    public DialogTemplateRow(Template2Row? row) => throw new NotImplementedException("#5");
    public Template2Row? Result => throw new NotImplementedException("#5");
}

public class DialogTemplateSelect : Window
{
    public class ResultValue { public string TemplateName; public DateTime[] TemplateDt; public bool Delayed; }
    public DialogTemplateSelect(List<string> templateList) => throw new NotImplementedException("#5");
    public ResultValue? Result => throw new NotImplementedException("#5");
}

public class DialogPrinterSelect : Window
{
    public string Result => throw new NotImplementedException("#5");
}
