using System;
using System.Windows.Media.Imaging;

namespace LORVIVIO.UniversalLog.Commands
{
    /// <summary>
    /// Represents all of the application specific icons used by the universal log tool.
    /// </summary>
    public static class UniversalLogIcons
    {
        #region Fields
        /// <summary>
        /// A synchronisation object used to make this class thread-safe.
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// The private field used for the <see cref="Email"/> property.
        /// </summary>
        private static BitmapSource _email;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the email 16 by 16 icon.
        /// </summary>
        public static BitmapSource Email
        {
            get
            {
                // This first check skips the lock on every call once the icon has been loaded.
                if (_email == null)
                {
                    lock (_syncRoot)
                    {
                        // Checked again inside the lock so that two threads that both saw null
                        // load the image only once.
                        if (_email == null)
                        {
                            _email = EnsureLoaded("email16cyan.png");
                        }
                    }
                }

                return _email;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Ensures that the bitmap in the specified resource is actually loaded and available
        /// to be used.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>
        /// The loaded bitmap using a uri to the resource specified by the resource name.
        /// </returns>
        private static BitmapSource EnsureLoaded(string resourceName)
        {
            string assemblyName = typeof(UniversalLogIcons).Assembly.GetName().Name;
            string path = string.Format("pack://application:,,,/{0};component/Resources/{1}", assemblyName, resourceName);
            Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);
            BitmapSource source = new BitmapImage(uri);
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it, which a shared static icon needs.
            source.Freeze();
            return source;
        }
        #endregion
    }
} // LORVIVIO.UniversalLog.Commands
