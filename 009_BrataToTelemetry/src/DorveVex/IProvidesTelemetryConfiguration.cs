/*
 * Declares an empty class with no members in the DorveVex namespace.
 */
namespace DorveVex{
    class IProvidesTelemetryConfiguration
    {
    }
}
