// Stand-in for Infragistics WebUI's shared pieces (no registry serves them): the interfaces
// that the first-commit part of UltraWebGrid (003_InfragisticsWebUIUltraWebGrid/src/UltraWebGrid.cs)
// names in its base list, and the namespaces its using directives name. They carry no members:
// nothing calls any. No licence logic: IUltraLicensedComponent is an empty marker.
namespace Infragistics.WebUI.Shared
{
    public interface IUltraLicensedComponent { }
    public interface IGetClientSideEvents { }
    public interface IPlugInConsumer { }
    public interface IProvideDesignTimeHtml { }
    public interface ICanEditNavBar { }
    public interface ISupportPresetSerialization { }
    public interface IResolveStyles { }
    public interface IXPathDataNavigable { }
    public interface ISmartCallbackRender { }
    public interface IProvideStyleSheet { }
    public interface IProvideAppStyling { }
    public interface IProvideDefaultStyles { }

    // The client-side handler names that the pages set on the editors, date chooser and combo;
    // the plain rendering has no client script, so they are only kept.
    public class EditClientSideEvents
    {
        public string AfterSelectChange { get; set; }
        public string BeforeDropDown { get; set; }
        public string CustomButtonPress { get; set; }
        public string EditKeyDown { get; set; }
        public string KeyDown { get; set; }
    }
}

namespace Infragistics.WebUI.CalcEngine
{
    public interface IUltraCalcParticipant { }
}

namespace Infragistics.WebUI.WebControls
{
    public interface IProvideImageDirectoryResolution { }
}

namespace Infragistics.WebUI.Misc { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.Design { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.Util { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.Util.Serialization { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.UltraWebGrid.Utilities { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.UltraWebGrid.UltraCalc { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.UltraWebGrid.Auxiliary { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.UltraWebGrid.Exporter { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.NamedStyle { internal static class NamespaceMarker { } }
namespace Infragistics.WebUI.WebDataInput { internal static class NamespaceMarker { } }
