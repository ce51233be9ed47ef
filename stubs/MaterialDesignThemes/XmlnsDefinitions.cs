// Stand-in for MaterialDesignThemes: maps its XAML namespace to MaterialDesignThemes.Wpf.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
