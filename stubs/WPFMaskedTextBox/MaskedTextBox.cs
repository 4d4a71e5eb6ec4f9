// Stand-in for the WPFMaskedTextBox package (not served here): only the members CalriTia uses.
using System.Windows.Controls;

namespace WPFMaskedTextBox;

/// <summary>A plain TextBox; CalriTia sets no mask on it.</summary>
public class MaskedTextBox : TextBox
{
}
