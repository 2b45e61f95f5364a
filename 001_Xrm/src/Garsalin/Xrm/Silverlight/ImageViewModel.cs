/*
 * Wraps a BitmapImage download for data binding, exposing the loading state, the download progress
 * and the image, and falling back to a second image if the download fails. A null or empty URL
 * uses the fallback at once without downloading. Change notifications are raised only when a value
 * actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Garsalin.Xrm.Silverlight
{
    public class ImageViewModel : INotifyPropertyChanged
    {
        bool _isLoading;
        BitmapImage _img;

        int _progress;

        public ImageViewModel(string imageUrl)
            : this(imageUrl, null)
        {}

        public ImageViewModel(string imageUrl, BitmapImage fallbackImage)
        {
            if (string.IsNullOrEmpty(imageUrl))
            {
                _img = fallbackImage;
                return;
            }
            
            IsLoading = true;
            _img = new BitmapImage();
            _img.ImageOpened += (s, e) => { IsLoading = false; };
            _img.DownloadProgress += (s, e) => { DownloadProgress = e.Progress; };
            // On failure the view model switches to the fallback, which may be null. Because Image
            // has no setter, "Image" is raised by hand.
            _img.ImageFailed += (s, e) =>
            {
                IsLoading = false;
                _img = FallbackImage;
                OnPropertyChanged("Image");
            };
            // Handlers are attached before UriSource is set, so events from the download are not
            // missed. Both relative and absolute URLs are accepted.
            _img.UriSource = new Uri(imageUrl, UriKind.RelativeOrAbsolute);

            // The failure handler reads FallbackImage when it runs. On the empty-URL path this
            // property is never set and stays null, even though Image holds the fallback.
            FallbackImage = fallbackImage;
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            private set
            {
                // Repeated values raise no notification; for example, progress events reporting
                // the same percentage twice notify once.
                if (value == _isLoading)
                {
                    return;
                }

                _isLoading = value; OnPropertyChanged("IsLoading");
            }
        }
        public int DownloadProgress
        {
            get
            {
                return _progress;
            }
            private set
            {
                if (value == _progress)
                {
                    return;
                }

                _progress = value; OnPropertyChanged("DownloadProgress");
            }
        }

        public BitmapImage Image
        {
            get
            {
                return _img;
            }
        }

        public BitmapImage FallbackImage { get; private set; }

        protected virtual void OnPropertyChanged(string propertyname)
        {
            var pc = PropertyChanged;
            if (pc == null)
            {
                return;
            }

            pc(this, new PropertyChangedEventArgs(propertyname));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
