/*
 * Picks one of two bindings at XAML load time from the running app's client type: PicBinding for
 * picture clients, VdoBinding for any other type.
 */
using GARLEZO.Basic.Services.Extends;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace GARLEZO.Client.Services
{
    public class ClientSourceExtension : MarkupExtension
    {
        public BindingBase PicBinding { get; set; }
        public BindingBase VdoBinding { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var app = Application.Current.GetIApp();
            if (app != null)
            {
                if (app.GetClientType() == GARLEZO.Basic.Models.ClientType.Picture)
                {
                    return PicBinding;
                }
                else
                {
                    return VdoBinding;
                }
            }
            // With no app available the extension yields null, so the target gets no binding.
            return null;
        }
    }
}
