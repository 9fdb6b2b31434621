/*
 * Lets a combo box item report its playlist quality, which is read-only here.
 */
using VideoDownloader.Model;

namespace VideoDownloader.ViewModels
{
    public interface IQualitySelectComboboxItemViewModel
    {
        PlaylistQuality Quality { get; }
    }
}
