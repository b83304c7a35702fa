/*
 * Picks which of three button views displays an ActionButton item, based on its Color value. The
 * CTA colours get the primary full style, Admin, Minion and Overview get the primary transparent
 * one, and Approve, Cancel and Destroy get the secondary transparent one.
 */
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;
using VelbeRa.Fennofen.Forms.UI.CustomControls.InlineActionButtonTemplates;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    public class InlineActionButtonDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The templates are static, so every selector instance returns the same three DataTemplate
        /// objects.
        /// </summary>
        private static readonly DataTemplate PrimaryFullActionButtonDataTemplate = new DataTemplate(typeof(PrimaryFullActionButton));
        private static readonly DataTemplate PrimaryTransparentActionButtonDataTemplate = new DataTemplate(typeof(PrimaryTransparentActionButton));
        private static readonly DataTemplate SecondaryTransparentActionButtonDataTemplate = new DataTemplate(typeof(SecondaryTransparentActionButton));

        public static void Init() { }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ActionButton actionButton)
            {
                switch (actionButton.Color)
                {
                    case ActionButtonColor.CTA1:
                    case ActionButtonColor.CTA2:
                        return PrimaryFullActionButtonDataTemplate;
                    case ActionButtonColor.Admin:
                    case ActionButtonColor.Minion:
                    case ActionButtonColor.Overview:
                        return PrimaryTransparentActionButtonDataTemplate;
                    case ActionButtonColor.Approve:
                    case ActionButtonColor.Cancel:
                    case ActionButtonColor.Destroy:
                        return SecondaryTransparentActionButtonDataTemplate;
                }
            }
            // Any item that is not an ActionButton, or an ActionButton whose colour is not listed
            // above, falls back to the primary full template.
            return PrimaryFullActionButtonDataTemplate;
        }
    }
}
