/*
 * The reports the Report menu offers; MainViewModel keeps the chosen one for the report window.
 */
namespace APTAT.DAL.Types
{
    public enum ReportKind
    {
        ExecutiveWithValkyrie,
        DetailedPerDeviceWithValkyrie,
        DetailedPerProgramWithValkyrie
    }
}
