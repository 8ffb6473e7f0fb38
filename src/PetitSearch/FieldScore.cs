/*
 * Plain data classes with no logic of their own. FieldScore holds one field's scoring details:
 * positions, token length, BM25 score, phrase-match score and final score. Its Bm25ScoreReport
 * keeps the values behind the BM25 score, so a result can be inspected or serialized later.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace PetitSearch;

[DebuggerDisplay("FieldName={FieldName} Token={Token} QueryToken={QueryToken} Bm25Score={Bm25Score} PhraseMatchScore={PhraseMatchScore} FinalScore={FinalScore}")]
public class FieldScore
{
  public string FieldName { get; set; }
  public string Analyzer { get; set; }
  public int TokenLength { get; set; }
  public short FieldPosition { get; set; }
  public short QueryPosition { get; set; }

  public double Bm25Score { get; set; }
  public Bm25ScoreReport Bm25ScoreReport { get; set; }

  public double PhraseMatchScore { get; set; }

  public double FinalScore { get; set; }
  public string QueryToken { get; set; }
}

[DebuggerDisplay("PseudoTf={PseudoTf} PseudoIdf={PseudoIdf} FieldLengthNormalized={FieldLengthNormalized} Boost={Boost} Bm25FieldScore={Bm25FieldScore}")]
public class Bm25ScoreReport
{
  public int TermFrequency { get; set; }

  public double K { get; set; }
  public double B { get; set; }

  public double PartialMatchScore { get; set; }

  public double FieldLengthNormalized { get; set; }

  public double PseudoTf { get; set; }
  public double PseudoIdf { get; set; }

  public double Bm25FieldScore { get; set; }

  public double Boost { get; set; }

  /// <summary>
  /// IsConstScore is computed and never stored. It is true exactly when ConstScore has a value, so
  /// setting ConstScore to null turns it off.
  /// </summary>
  public bool IsConstScore => ConstScore != null;
  public double? ConstScore { get; set; }
}
