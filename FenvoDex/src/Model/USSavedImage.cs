/*
 * Bindable pair of a USImage and a bitmap rendered from it. The SavedUSImage getter supplies an
 * empty USImage when the field is null. The constructors set the image field directly and the
 * bitmap through its property; no listener can be attached yet, so no event reaches anyone during
 * construction.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using TorriLin.OldUSKit;

namespace FenvoDex.Model;

public class USSavedImage : INotifyPropertyChanged
{
    private USImage? savedUSImage = null;

    private BitmapSource? savedRenderTargetBitmap = null;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The getter never returns null, even after null is assigned, because it creates a new
    /// USImage.
    /// </summary>
    public USImage? SavedUSImage
    {
        get
        {
            savedUSImage ??= new USImage();

            return savedUSImage;
        }
        set
        {
            if (Equals(savedUSImage, value))
            {
                return;
            }
            savedUSImage = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SavedUSImage)));
        }
    }

    public BitmapSource? SavedRenderTargetBitmap
    {
        get => savedRenderTargetBitmap;
        set
        {
            if (Equals(savedRenderTargetBitmap, value))
            {
                return;
            }

            savedRenderTargetBitmap = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SavedRenderTargetBitmap)));

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SavedRenderTargetBitmap)));
        }
    }

    public USSavedImage()
    {
        
    }

    public USSavedImage(EVRELIORawImage rawImage)
    {
    }

    /// <summary>
    /// The cast to RenderTargetBitmap throws InvalidCastException for any other BitmapSource type,
    /// such as a decoded file image. A null argument passes.
    /// </summary>
    public USSavedImage(USImage usimge, BitmapSource renderTargetBitmap)
    {
        this.savedUSImage = usimge;
        this.SavedRenderTargetBitmap = (RenderTargetBitmap?)renderTargetBitmap;
    }

    /// <summary>
    /// Builds a new USImage from the raw image and marks. Unlike the previous constructor, this one
    /// accepts any BitmapSource without a cast.
    /// </summary>
    public USSavedImage(EVRELIORawImage usrawimage, USMarkGroup markGroup, BitmapSource renderTargetBitmap)
    {
        this.savedUSImage = new USImage(usrawimage, markGroup);
        this.SavedRenderTargetBitmap = renderTargetBitmap;
    }

    /// <summary>
    /// Raises PropertyChanged with the given arguments, and does nothing when there are no
    /// subscribers.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
