namespace Community
{
    /// <summary>Reads the text of a QR code in an image file; the platform head implements it.</summary>
    public interface CustomInterface
    {
        string GetQRCodeFromImage(string path);
    }

    /// <summary>A short toast; the platform head implements it.</summary>
    public interface IMessage
    {
        void ShortAlert(string message);
    }

    /// <summary>Opens the device's location settings; the platform head implements it.</summary>
    public interface ILocSettings
    {
        void OpenSettings();
    }
}
