/*
 * Contract for a window that reports and toggles its loading and shadowed states.
 */
#pragma warning disable CS4014

namespace CalriTia.Presentation.Ui;

public interface IWaitableWindow
{
    public bool IsLoading();
    public void SetLoading(bool value);
    public bool IsShadowed();
    public void SetShadowed(bool value);
}
