/*
 * Tests of the example's kit pieces, each started through SceneTest.Start and driven by typed
 * commands: a buy overlay that tracks whether its item can be bought, a texture loader that
 * reports a loaded texture or null, and an object sized to a share of the screen width.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class KitTests : SceneTest
{
    [Fact]
    public void OverlayIsShownWhileItsItemCannotBeBought()
    {
        Start();
        // Overlay 0 starts hidden while overlay 2 starts shown, so the initial state already
        // depends on each overlay's own item.
        Image overlay = scene.overlays[0].GetComponent<Image>();
        Assert.False(overlay.enabled);
        Assert.True(scene.overlays[2].GetComponent<Image>().enabled);

        // The wait gives the overlay time to pick up the changed purchasable flag; the test
        // expects overlay 0 to follow coins_100.
        Type("purchasable coins_100 false", "wait 0.2");

        Assert.True(overlay.enabled);
    }

    [Fact]
    public void TextureLoaderHandsOnTheTextureOrNull()
    {
        Start();
        // A 33-byte file is written to the temp folder, and the loader is expected to report it as
        // a 3x2 texture.
        string path = Path.Combine(Path.GetTempPath(), "dorderel-test.png");
        byte[] png = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 3, 0, 0, 0, 2 }.CopyTo(png, 0);
        File.WriteAllBytes(path, png);

        Assert.Contains("Texture: 3x2", Type("texture file://" + path));
        Assert.Contains("Texture: null", Type("texture file://" + path + ".missing"));
        // After both loads, with and without a file, the test expects no object named
        // WWWTextureLoader to be left in the scene.
        Assert.Null(GameObject.Find("WWWTextureLoader"));
    }

    [Theory]
    [InlineData(false, 216)]
    [InlineData(true, 72)]
    public void ObjectIsScaledToItsShareOfTheScreenWidth(bool scaleDownOnly, int expected)
    {
        // The constructor sets a 1080-wide screen, so 108 pixels is one tenth of the width; at 720
        // that is 72, and at 2160 it would be 216, but with scaleDownOnly the object keeps its 72.
        Start(scene => scene.scaled.scaleDownOnly = scaleDownOnly);
        Assert.Contains("Scaled object: 108 pixels wide", Type("state"));

        Assert.Contains("Scaled object: 72 pixels wide", Type("resolution 720 1280", "wait 0.1", "state"));
        Assert.Contains("Scaled object: " + expected + " pixels wide", Type("resolution 2160 1280", "wait 0.1", "state"));
    }
}
