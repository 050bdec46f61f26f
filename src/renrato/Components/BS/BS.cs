// The base-data module's namespace, imported by the CM components; none of its classes is called here.
namespace renrato.Components.BS
{
}
