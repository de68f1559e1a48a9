namespace GARLEZO
{
  /// <summary>
  /// No explicit values, so members number from zero in declaration order; reordering changes
  /// stored or compared integers.
  /// </summary>
  public enum RenderSoftType
  {
    Max,
    Maya,
    C4D
  }
}
