/*
 * Hosts the tara dictionary screen, with its tree and fields bound to DictionaryTarasViewModel as
 * the DataContext. Loading asks the view model to load categories, and each non-null tree
 * selection is passed to the view model. Construction and disposal are logged through the App
 * instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalriTia.Presentation.Menu;
using CalriTia.Presentation.Ui;
using CalriTia.ViewModels.Dictionary;
using MaterialDesignThemes.Wpf;

namespace CalriTia.Presentation.Views.Dictionary;

public partial class ViewDictionaryTaras : UserControl, IDisposable, IView
{
  /// <summary>
  /// The shared App instance is used here only for its Warn log calls.
  /// </summary>
  private readonly App _app = App.Instance;
  private readonly DictionaryTarasViewModel _viewModel;

  public ViewDictionaryTaras()
  {
    _viewModel = new DictionaryTarasViewModel();
    _app.Warn("ViewDictionaryTaras()");
    InitializeComponent();
    DataContext = _viewModel;
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Only logs; nothing else is released here.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    _app.Warn("~ViewDictionaryTaras()");
  }

  public IMenu GetMenu()
  {
    return new MenuDictionary();
  }

  public void OnMenuItemClick(UiMenuItem menuItem)
  {
  }

  /// <summary>
  /// Always returns true, so this view never blocks a menu click.
  /// </summary>
  public bool BeforeMenuItemClick()
  {
    return true;
  }

  private void UserControl_Loaded(object sender, RoutedEventArgs e)
  {
    _viewModel.LoadCategory();
  }

  private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
  {
    // Clearing the selection gives a null SelectedItem, which is not forwarded, so the view model
    // keeps its last selected item.
    if (Tree.SelectedItem != null)
    {
      _viewModel.SelectedItemChanged(Tree.SelectedItem);
    }
  }

  private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
  {
  }

  private void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
  {

  }

  private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
  }

  private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
  {
  }

  private void tbOwnWeight_PreviewTextInput(object sender, TextCompositionEventArgs e)
  {
    if (e.Text.Length > 0)
    {
    }
  }

  private void tbBarcodePrefix_PreviewTextInput(object sender, TextCompositionEventArgs e)
  {
  }
}
