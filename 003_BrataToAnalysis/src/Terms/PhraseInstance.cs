/*
 * Records one phrase occurrence: its requirement id, its character span and a chunk tag. All three
 * are plain settable values that are null until assigned.
 */
namespace BrataTo.Analysis.Terms
{
    public class PhraseInstance
       {
           private string _requirementId;
           private Span _span;
           public string RequirementId { get => _requirementId; set => _requirementId = value; }
           public Span Span { get => _span; set => _span = value; }
           public string ChunkTag { get; set; }
           public PhraseInstance()
           {
           }
       }
}
