/*
 * Interpolation modes, numbered 0 to 4 in declaration order, from default to bicubic.
 */
namespace Talvifen.IdentityGuard.Shared.Native
{
  public enum InterpolationHint
  {
    InterpolationHintDefault,
    InterpolationHintNearestNeighbor,
    InterpolationHintBilinear,
    InterpolationHintAveraging,
    InterpolationHintBicubic
  }
}
