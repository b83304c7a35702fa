/*
 * Builds the property objects for item fields and script parameters by switching on the field
 * type. GetScriptParameter handles fewer types than GetItemField. Both fall back to
 * UnknownProperty, so neither returns null. Services the caller does not pass in, such as the
 * dialog service, analytics, the error catcher and the item and list services, are resolved from
 * the global AppContainer when a property is created, so that container must be set up before
 * either method is called. The two methods take the event aggregator and the navigation service in
 * opposite parameter order.
 */
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Forms.Services.FieldFactory
{
    public static class ItemFieldFactory
    {
        public static IProperty GetScriptParameter(ScriptParameterDTO scriptParameterDTO, IEventAggregator eventAggregator,
            INavigationService navigationService)
        {
            IProperty property;

            // The DTO is cast to ScriptParameterDTOV1 to read its type. Any other
            // ScriptParameterDTO subtype throws InvalidCastException here, and a null DTO throws
            // NullReferenceException on the Type access.
            switch (((ScriptParameterDTOV1) scriptParameterDTO).Type)
            {
                case ItemFieldTypeDTO.TEXT:
                case ItemFieldTypeDTO.LONGTEXT:
                    property = new TextProperty(scriptParameterDTO);
                    break;

                case ItemFieldTypeDTO.DATE:
                    property = new DateProperty(scriptParameterDTO);
                    break;

                case ItemFieldTypeDTO.TIME:
                    property = new TimeProperty(scriptParameterDTO);
                    break;

                case ItemFieldTypeDTO.NUMBER:
                    property = new NumberProperty(scriptParameterDTO);
                    break;

                case ItemFieldTypeDTO.CHECK:
                    property = new CheckBoxProperty(scriptParameterDTO);
                    break;

                // Computed choice types map to the same select properties as the ordinary choice
                // types.
                case ItemFieldTypeDTO.CHOICE:
                case ItemFieldTypeDTO.COMPUTEDCHOICE:
                    property = new SingleSelectProperty(scriptParameterDTO, eventAggregator, AppContainer.Container.Resolve<IDialogService>(),
                        AppContainer.Container.Resolve<IAnalytics>(), AppContainer.Resolve<ErrorCatcher>());
                    break;

                case ItemFieldTypeDTO.MULTICHOICE:
                case ItemFieldTypeDTO.COMPUTEDMULTICHOICE:
                    property = new MultiSelectProperty(scriptParameterDTO, eventAggregator, AppContainer.Container.Resolve<IDialogService>(),
                        AppContainer.Container.Resolve<IAnalytics>(), AppContainer.Resolve<ErrorCatcher>());
                    break;

                case ItemFieldTypeDTO.ITEMRELATION:
                    property = new ItemRelationProperty(scriptParameterDTO, eventAggregator);
                    break;

                // FILE and IMAGE share AttachmentsProperty; the boolean argument is false for
                // files and true for images. This constructor takes no showOnCni flag.
                case ItemFieldTypeDTO.FILE:
                    property = new AttachmentsProperty(scriptParameterDTO, false, navigationService, AppContainer.Container.Resolve<IDialogService>(), AppContainer.Container.Resolve<IAnalytics>());
                    break;
                
                case ItemFieldTypeDTO.IMAGE:
                    property = new AttachmentsProperty(scriptParameterDTO, true, navigationService, AppContainer.Container.Resolve<IDialogService>(), AppContainer.Container.Resolve<IAnalytics>());
                    break;

                // Types handled only in GetItemField, such as LABEL, LOCATION or SIGNATURE, become
                // UnknownProperty for script parameters.
                default:
                    property = new UnknownProperty(scriptParameterDTO);
                    break;
            }

            return property;
        }

        /// <summary>
        /// The optional arguments only reach certain types: auditId and showOnCni go only to
        /// attachment properties, and currentItem goes only to inline-child properties.
        /// </summary>
        public static IProperty GetItemField(ItemProperty itemProperty, INavigationService navigationService,
            IEventAggregator eventAggregator, int? auditId = null, Item currentItem = null, bool showOnCni = false)
        {
            IProperty property;

            switch(itemProperty.ItemFieldType)
            {
                case ItemFieldTypeDTO.TEXT:
                case ItemFieldTypeDTO.LONGTEXT:
                // ACCESSLEVEL has no property type of its own and is built as a TextProperty.
                case ItemFieldTypeDTO.ACCESSLEVEL:
                    property = new TextProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.NUMBER:
                    property = new NumberProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.DATE:
                    property = new DateProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.TIME:
                    property = new TimeProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.CHOICE:
                case ItemFieldTypeDTO.COMPUTEDCHOICE:
                    property = new SingleSelectProperty(itemProperty, eventAggregator, AppContainer.Container.Resolve<IDialogService>(),
                        AppContainer.Container.Resolve<IAnalytics>(), AppContainer.Container.Resolve<ErrorCatcher>());
                    break;

                case ItemFieldTypeDTO.MULTICHOICE:
                case ItemFieldTypeDTO.COMPUTEDMULTICHOICE:
                    property = new MultiSelectProperty(itemProperty, eventAggregator, AppContainer.Container.Resolve<IDialogService>(),
                        AppContainer.Container.Resolve<IAnalytics>(), AppContainer.Container.Resolve<ErrorCatcher>());
                    break;

                case ItemFieldTypeDTO.CHECK:
                    property = new CheckBoxProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.LABEL:
                    property = new LabelProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.LOCATION:
                    property = new LocationProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.TOGGLE:
                    property = new ToggleButtonProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.ACTIONBUTTONS:
                    property = new ActionButtonsProperty(itemProperty);
                    break;

                case ItemFieldTypeDTO.MAP:
                    property = new MapProperty(itemProperty, eventAggregator);
                    break;

                case ItemFieldTypeDTO.SIGNATURE:
                    property = new SignatureProperty(itemProperty, eventAggregator);
                    break;

                case ItemFieldTypeDTO.FILE:
                    // auditId is set on the attachment view model after construction; with the
                    // default argument it is set to null.
                    property = new AttachmentsProperty(itemProperty, false, showOnCni, navigationService, AppContainer.Container.Resolve<IDialogService>(), AppContainer.Container.Resolve<IAnalytics>());
                    (property as AttachmentsProperty).ViewModel.AuditId = auditId;
                    break;

                case ItemFieldTypeDTO.IMAGE:
                    property = new AttachmentsProperty(itemProperty, true, showOnCni, navigationService, AppContainer.Container.Resolve<IDialogService>(), AppContainer.Container.Resolve<IAnalytics>());
                    (property as AttachmentsProperty).ViewModel.AuditId = auditId;
                    break;

                case ItemFieldTypeDTO.ITEMRELATION:
                    property = new ItemRelationProperty(itemProperty, eventAggregator);
                    break;

                // Inline children receive currentItem, which is null unless the caller passes it,
                // plus the item and list services resolved from the container.
                case ItemFieldTypeDTO.INLINECHILD:
                    property = new InlineChildProperty(itemProperty, eventAggregator, navigationService, currentItem,
                        AppContainer.Container.Resolve<IItemService>(), AppContainer.Container.Resolve<IListService>());
                    break;

                case ItemFieldTypeDTO.RTF:
                    property = new RtfProperty(itemProperty, eventAggregator);
                    break;

                case ItemFieldTypeDTO.TAGS:
                    property = new TagsProperty(itemProperty);
                    break;

                // Any type not listed above becomes UnknownProperty.
                default:
                    property = new UnknownProperty(itemProperty);
                    break;
            }

            return property;
        }
    }
}
