/*
 * FwHosted shares the value 0 with Armada; StandAlone is 1.
 */
namespace Agilent.SS.Host.Compact
{
    public enum eHostMode
    {
        Armada = 0,
        FwHosted = Armada,
        StandAlone = 1,
    }
}
