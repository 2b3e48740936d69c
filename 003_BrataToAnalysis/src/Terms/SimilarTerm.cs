/*
 * Pairs a lemma with a similarity score. Both are set by the constructor and stay changeable, and
 * no range is enforced on the score.
 */
namespace BrataTo.Analysis.Terms
{
    public class SimilarTerm
       {
           public SimilarTerm(string lemma, double similarityScore)
           {
               Lemma = lemma;
               SimilarityScore = similarityScore;
           }
           public string Lemma { get; set; }
           public double SimilarityScore { get; set; }
       }
}
