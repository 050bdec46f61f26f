// Stand-in for the vendor's client library: namespaces that the client imports but takes no type from.
namespace PlasticGui
{
    /// <summary>Holds the namespace: the console client uses none of the GUI helpers.</summary>
    public static class GuiNamespace { }
}

namespace Codice.Client.Common.Wizard
{
    /// <summary>Holds the namespace: the console client uses none of the wizard helpers.</summary>
    public static class WizardNamespace { }
}
