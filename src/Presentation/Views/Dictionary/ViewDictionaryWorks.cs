using System.Windows.Controls;

namespace CalriTia.Presentation.Views.Dictionary;

public class ViewDictionaryWorks : UserControl
{
    public ViewDictionaryWorks() => throw new NotImplementedException("#6");
}
