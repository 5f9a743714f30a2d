/*
 * Numbers the SV, EC and DV kinds as 0, 1 and 2.
 */
namespace Torrozo.Semi.Application.SecsToHost
{
    public enum AttributeType
    {
        SV = 0,
        EC = 1,
        DV = 2
    }
}
