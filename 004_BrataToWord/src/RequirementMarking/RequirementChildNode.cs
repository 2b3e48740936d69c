/*
 * Holds the requirement binding behind this node of the marking tree.
 */
namespace BrataTo.Word.RequirementMarking
{
	internal partial class RequirementChildNode
	{
		private readonly WordRequirementBinding _requirementParagraph;
	}
}
