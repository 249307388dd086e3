/*
 * How a program is started, as passed to StartProgramParm: normal, list or print.
 */
namespace ELVAZO.NetworkClient.Model.Enums
{
    public enum ProgramStartType
    {
        Normal,
        List,
        Print
    }
}
