/*
 * Four buffer-release options; implicit values 0 to 3 follow declaration order.
 */
namespace Talvifen.IdentityGuard.Shared.Native
{
  public enum BufferDisposalFlag
  {
    BufferDisposalFlagNone,
    BufferDisposalFlagGlobalFree,
    BufferDisposalFlagCoTaskMemFree,
    BufferDisposalFlagUnmapView
  }
}
