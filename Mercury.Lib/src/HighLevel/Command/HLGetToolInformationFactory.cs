/*
 * Picks the tool information reader for a tool. IFlash tools are checked first, whatever their
 * type. QSIT parent, QSIT child, airflow and FVT tools then go to the QSIT reader, and every other
 * type goes to the general reader, whose constructor rejects QSIT and FVT types.
 */
using Mercury.Lib.HighLevel.Tool;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLGetToolInformationFactory
    {
        public static IHLCommand GetHLCommand(byte toolID, byte subToolID)
        {
            if (ToolCharacteristics.UsesIFlash(toolID, subToolID))
                return new HLGetIFlashToolInformation(toolID, subToolID);

            switch (toolID)
            {
                case ToolType.QSITParentTool:
                case ToolType.AirflowTool:
                case ToolType.FVTTool:
                case ToolType.QSITChildTool:
                    return new HLGetQSITToolInformation(toolID, subToolID);
                default:
                    break;
            }
            return new HLGetToolInformation(toolID, subToolID);
        }
    }
}
