/*
 * One entry of the second list: the command's display name plus one element's index and text;
 * CommandViewPanel uses index -1 with "-" as its placeholder.
 */
namespace MelviRix.WT_CAN_Setting
{
	public class ParameterDisp
	{
		public string ParameterName { get; set; }
		public int ElementParameterIndex { get; set; }
		public string ElementParameter { get; set; }

		public ParameterDisp(string parameterName, int elementParameterIndex, string elementParameter)
		{
			ParameterName = parameterName;
			ElementParameterIndex = elementParameterIndex;
			ElementParameter = elementParameter;
		}
	}
}
