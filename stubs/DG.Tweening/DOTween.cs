// Stand-in for DOTween (DG.Tweening): IAPAvailable only names the namespace, so it stays empty.
namespace DG.Tweening
{
}
