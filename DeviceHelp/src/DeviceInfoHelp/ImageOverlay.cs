/*
 * Alpha-blends a 32-bit ARGB overlay onto a base bitmap. One method blends onto a clone at a given
 * point, the other blends straight into the base, centred. Both lock the bitmaps as
 * Format32bppArgb, so each pixel is four bytes in B, G, R, A order, and they step between rows by
 * Stride because rows may be padded. Each colour channel becomes overlay*alpha + base*(1-alpha),
 * truncated to a byte. The overlay's alpha only weights the mix and is never copied.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace DeviceInfoHelp;

public static class ImageOverlay
{
    // 按 alpha 通道将叠加图像混合到基础图像的副本上
    public static unsafe Bitmap FastOverlay(Bitmap baseImage, Bitmap overlayImage, Point position)
    {
        // The caller's base image is left untouched; the caller owns the returned clone and must
        // dispose it.
        Bitmap result = (Bitmap)baseImage.Clone();
        Rectangle rect = new Rectangle(0, 0, overlayImage.Width, overlayImage.Height);
        BitmapData overlayData = overlayImage.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        BitmapData resultData;
        try
        {
            // Only the area under the overlay is locked. If that rectangle reaches outside the
            // clone, LockBits throws, so the overlay is unlocked, the clone disposed and the
            // exception rethrown.
            resultData = result.LockBits(
                new Rectangle(position, overlayImage.Size),
                ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);
        }
        catch
        {
            overlayImage.UnlockBits(overlayData);
            result.Dispose();
            throw;
        }

        try
        {
            byte* overlayPtr = (byte*)overlayData.Scan0;
            byte* resultPtr = (byte*)resultData.Scan0;

            for (int y = 0; y < overlayData.Height; y++)
            {
                for (int x = 0; x < overlayData.Width; x++)
                {
                    int overlayOffset = y * overlayData.Stride + x * 4;
                    // Offsets in both buffers start at the origin of their locked rectangle, so
                    // the same x and y address matching pixels.
                    int resultOffset = y * resultData.Stride + x * 4;

                    // BGRA 顺序，使用 alpha 通道进行混合
                    float alpha = overlayPtr[overlayOffset + 3] / 255f;
                    // Example: alpha 128 gives about 0.502; overlay B 200 over base B 100 gives
                    // 200*0.502 + 100*0.498 = 150.2, stored as 150.
                    resultPtr[resultOffset] = (byte)(overlayPtr[overlayOffset] * alpha + resultPtr[resultOffset] * (1 - alpha)); // B
                    resultPtr[resultOffset + 1] = (byte)(overlayPtr[overlayOffset + 1] * alpha + resultPtr[resultOffset + 1] * (1 - alpha)); // G
                    resultPtr[resultOffset + 2] = (byte)(overlayPtr[overlayOffset + 2] * alpha + resultPtr[resultOffset + 2] * (1 - alpha)); // R
                    // Blended pixels are forced fully opaque whatever the alpha of either input.
                    resultPtr[resultOffset + 3] = 255; // A 完全不透明
                }
            }
        }
        finally
        {
            overlayImage.UnlockBits(overlayData);
            result.UnlockBits(resultData);
        }

        return result;
    }

    // In-place 方式叠加中心图像
    public static unsafe void CenterOverlayInPlace(Bitmap baseImage, Bitmap overlayImage)
    {
        // Centre offsets use integer division and go negative when the overlay is larger; e.g. a
        // 101x80 base with a 40x20 overlay gives x = 30, y = 30.
        int x = (baseImage.Width - overlayImage.Width) / 2;
        int y = (baseImage.Height - overlayImage.Height) / 2;

        BitmapData baseData = baseImage.LockBits(
            new Rectangle(0, 0, baseImage.Width, baseImage.Height),
            ImageLockMode.ReadWrite,
            PixelFormat.Format32bppArgb);

        BitmapData overlayData = overlayImage.LockBits(
            new Rectangle(0, 0, overlayImage.Width, overlayImage.Height),
            ImageLockMode.ReadOnly,
            PixelFormat.Format32bppArgb);

        try
        {
            byte* basePtr = (byte*)baseData.Scan0;
            byte* overlayPtr = (byte*)overlayData.Scan0;
            // Rows run in parallel; each iteration writes only its own base row, so no two threads
            // touch the same bytes.
            _ = Parallel.For(0, overlayData.Height, dy =>
              {
                  int by = y + dy;
                  // Rows and columns that fall outside the base are skipped, which clips an
                  // overlay larger than the base.
                  if (by < 0 || by >= baseData.Height) return;
                  byte* src = overlayPtr + dy * overlayData.Stride;
                  // dst points at the overlay's left edge within the base row. It is only
                  // dereferenced after the column check, so with a negative x it is never read
                  // outside the row.
                  byte* dst = basePtr + by * baseData.Stride + x * 4;
                  for (int dx = 0; dx < overlayData.Width; dx++)
                  {
                      int bx = x + dx;
                      if (bx < 0 || bx >= baseData.Width) continue;
                      int srcOffset = dx * 4;
                      int dstOffset = dx * 4;
                      byte b = src[srcOffset];
                      byte g = src[srcOffset + 1];
                      byte r = src[srcOffset + 2];
                      byte a = src[srcOffset + 3];
                      // Fully transparent pixels leave the base as it is, fully opaque ones are
                      // copied, and only partial alpha pays for the float blend; the base's own
                      // alpha byte is never changed.
                      if (a == 0)
                          continue;
                      else if (a == 255)
                      {
                          dst[dstOffset] = b;
                          dst[dstOffset + 1] = g;
                          dst[dstOffset + 2] = r;
                      }
                      else
                      {
                          float alpha = a / 255f;
                          float inv = 1 - alpha;
                          dst[dstOffset] = (byte)(b * alpha + dst[dstOffset] * inv);
                          dst[dstOffset + 1] = (byte)(g * alpha + dst[dstOffset + 1] * inv);
                          dst[dstOffset + 2] = (byte)(r * alpha + dst[dstOffset + 2] * inv);
                      }
                  }
              });
        }
        finally
        {
            baseImage.UnlockBits(baseData);
            overlayImage.UnlockBits(overlayData);
        }
    }
}
