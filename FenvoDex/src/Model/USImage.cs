/*
 * Pairs an EVRELIORawImage with a USMarkGroup. Both properties create an empty object on read
 * whenever the backing field is null, including after null is assigned, so readers always get an
 * object. The constructors let callers supply either or both up front.
 */
using TorriLin.OldUSKit;

namespace FenvoDex.Model;

public class USImage
{
    public EVRELIORawImage RawImage
    {
        get
        {
            rawImage ??= new EVRELIORawImage();

            return rawImage;
        }

        set => rawImage = value;
    }

    public USMarkGroup TheMarks
    {
        get
        {
            theMarks ??= new USMarkGroup();

            return theMarks;
        }

        set => theMarks = value;
    }

    private EVRELIORawImage? rawImage = null;

    private USMarkGroup? theMarks = null;

    public USImage()
    {
    }

    public USImage(EVRELIORawImage rawImage)
    {
        this.rawImage = rawImage;
    }

    public USImage(EVRELIORawImage rawImage, USMarkGroup markGroup)
    {
        this.rawImage = rawImage;
        this.theMarks = markGroup;
    }
}
