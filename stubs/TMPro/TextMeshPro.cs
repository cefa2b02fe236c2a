// Stand-in for TextMesh Pro (TMPro): IAPAvailable only names the namespace, so it stays empty.
namespace TMPro
{
}
