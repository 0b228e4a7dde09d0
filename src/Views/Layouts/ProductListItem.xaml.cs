/*
 * A vertical stack layout whose code only loads its XAML-defined content when it is constructed.
 */
using System.Runtime.CompilerServices;
using TelviRia.Views.Layouts;
using TelviRia.ViewModels;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Maui.Controls.Xaml;

namespace TelviRia.Views.Layouts;

public partial class ProductListItem : VerticalStackLayout
{
    public ProductListItem()
    {
        InitializeComponent();
    }

}
