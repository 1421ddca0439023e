// Stand-in for the iOS native camera plugin (IOSCamera): this device is Android, not iOS, so nothing
// is ever picked and OnImagePicked never fires.
using System;
using UnityEngine;

public class IOSImagePickResult
{
    public IOSImagePickResult(Texture2D image)
    {
        Image = image;
    }

    public Texture2D Image { get; private set; }

    public bool IsSucceeded
    {
        get { return Image != null; }
    }
}

public static class IOSCamera
{
    public static event Action<IOSImagePickResult> OnImagePicked;
}
