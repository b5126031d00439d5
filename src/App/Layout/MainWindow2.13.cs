/*
 * Holds the main window's background-worker callbacks: completion handlers update status text and
 * the loading indicator, and nested context classes carry the inputs for work methods.
 * AddImagesContext walks the given folders and files, keeps those the owner can turn into a
 * bitmap, and hands the paths and bitmaps to the owner's layout. ImageLoadState fills a canvas
 * request's image cache and records failures. On completion it removes failed items, loads the
 * request's own image, lists missing files in a startup dialog, checks the request's tick values
 * and applies window state and layout. ChecksumState writes encoded settings to an output path and
 * returns a result that OnFileCheckCompleted reads back with the same string keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace App.Layout
{
    public partial class MainWindow2
    {
        #region Event Handlers

        /// <summary>
        ///     When loading is finished and the content was not loaded yet, the status label visibility is updated.
        /// </summary>
        private void OnLoadFinishedShowLabel(object s, RunWorkerCompletedEventArgs args)
        {
            // Once content has loaded, the status label is left as it is.
            if (contentLoaded) return;

            // The visibility value comes from the constant table and is cast to Visibility.
            SingletonHolder29.Invoke(statusLabel, (Visibility)ConstantTable.Get(6680));
        }

        /// <summary>
        ///     When the last init worker is finished, the view is refreshed and the loading animation ends.
        /// </summary>
        private void OnLoadCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // The refreshes run in a fixed order: image list, zoom controller, view, tool state,
            // then control states; the status update comes only after the loading indicator is
            // hidden.
            RefreshImageList();
            Holder70.Invoke(ZoomController);
            RefreshView2();
            UpdateToolState();
            ApplyControlStates();
            //End loading animation
            Logger.HideLoading();
            BeginStatusUpdate(StringTable.Get(19615));
        }

        /// <summary>
        ///     When a file has been written, the result is shown to the user (or an error if writing failed)
        /// </summary>
        private void OnFileCheckCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            //Dismiss loading animation
            Logger.HideLoading();
            //Convert supplied arguments to applicable arguments
            var result = (Dictionary<string, object>)Holder61.Invoke(args);
            // These keys match the ones WriteChecksum writes: its file-type label arrives here as
            // the message, followed by the success flag and the output path.
            var message = (string)SharedInstanceHolder18.Invoke(result, StringTable.Get(19644));
            var success = (bool)SharedInstanceHolder18.Invoke(result, StringTable.Get(19661));
            // Unlike the other fields, this flag is optional: a missing key or a non-bool value
            // both give false.
            var openAfterwards = result.TryGetValue(StringTable.Get(19684), out var openValue) && openValue is bool open && open;
            var path = (string)SharedInstanceHolder18.Invoke(result, StringTable.Get(19699));
            // On success the status text is set, and the path is passed on only when the open flag
            // is set.
            if (success)
            {
                BeginStatusUpdate(StringTable.Get(19716));
                if (openAfterwards)
                {
                    Holder130.Call(path);
                }
            }
            else
            {
                // On failure the status text is set to null before the error message box.
                BeginStatusUpdate(null);
                // The two failure messages differ only in their string-table texts and in the
                // button and icon constants; each adds a formatted part with currentPath when it
                // is set, and an empty string otherwise.
                if (!openAfterwards)
                {
                    ServiceHolder22.Call(Holder96.Call(StringTable.Get(19759), currentPath != null ?
                        Holder96.Call(StringTable.Get(19945), currentPath) : ""), StringTable.Get(20010),
                        (MessageBoxButton)ConstantTable.Get(6684), (MessageBoxImage)ConstantTable.Get(6688));
                }
                else
                {
                    ServiceHolder22.Call(Holder96.Call(StringTable.Get(20067), currentPath != null ?
                        Holder96.Call(StringTable.Get(19945), currentPath) : ""), StringTable.Get(20307),
                        (MessageBoxButton)ConstantTable.Get(6692), (MessageBoxImage)ConstantTable.Get(6696));
                }
            }
            //End animation for loading
            Logger.HideLoading();
        }

        #endregion
    }

    public partial class MainWindow2
    {
        [Serializable]
        internal sealed class DoWorkHandlers
        {
            /// <summary>
            /// DoWork is a static handler field, and Instance is created once through
            /// ServiceHolder38.
            /// </summary>
            public static DoWorkEventHandler DoWork;
            public static readonly DoWorkHandlers Instance = ServiceHolder38.Call();

            internal void HandleDoWork(object sender, DoWorkEventArgs e)
            {
                // The sender and event arguments are ignored.
                StaticHolder84.Call(ConstantTable.Get(26584));
            }
        }

        //Loads the images of the given folders and files
        private sealed class AddImagesContext
        {
            /// <summary>
            /// paths are the input folders and files, worker receives the progress reports, and
            /// owner both supplies the bitmap loader and receives the result.
            /// </summary>
            public string[] paths;
            public BackgroundWorker worker;
            public MainWindow2 owner;

            internal void ScanPaths(object sender, DoWorkEventArgs e)
            {
                var foundPaths = StaticHolder51.Call();
                var bitmaps = ServiceHolder95.Call();

                // With null or empty paths the loop is skipped, but the post-processing and
                // LoadItems still run.
                if (paths != null && paths.Length != 0)
                {
                    for (var index = ConstantTable.Get(26588); index < paths.Length; index += ConstantTable.Get(26608))
                    {
                        var path = paths[index];
                        // Each path is tested as a directory first, then as a file; a path that is
                        // neither is skipped.
                        if (Holder118.Call(path)) //Input directory
                        {
                            var files = StaticHolder89.Call(path);
                            for (var fileIndex = ConstantTable.Get(26592); fileIndex < files.Length; fileIndex += ConstantTable.Get(26600))
                            {
                                var file = files[fileIndex];
                                // A file counts only if the owner returns a bitmap; the path and
                                // bitmap are added together, so both collections stay paired.
                                var bitmap = owner.GetBitmapForFile(file);
                                if (bitmap != null)
                                {
                                    ServiceHolder50.Invoke(foundPaths, file);
                                    ServiceHolder96.Invoke(bitmaps, file, bitmap);
                                }

                                // The report carries the count of found paths, not a percentage,
                                // and is skipped while that count is at or below the threshold.
                                if (StaticHolder10.Invoke(foundPaths) <= ConstantTable.Get(26596)) continue;
                                //Report progress
                                Holder128.Invoke(worker, StaticHolder10.Invoke(foundPaths));
                            }
                        }
                        else if (InstanceHolder116.Call(path)) //Input file
                        {
                            var bitmap = owner.GetBitmapForFile(path);
                            if (bitmap != null)
                            {
                                ServiceHolder50.Invoke(foundPaths, path);
                                ServiceHolder96.Invoke(bitmaps, path, bitmap);
                            }

                            if (StaticHolder10.Invoke(foundPaths) <= ConstantTable.Get(26604)) continue;
                            //Report progress
                            Holder128.Invoke(worker, StaticHolder10.Invoke(foundPaths));
                        }
                    }
                }

                // foundPaths is processed with a value from InstanceHolder15 before being passed
                // to LoadItems with the bitmaps.
                SharedInstanceHolder20.Invoke(foundPaths, InstanceHolder15.Call());
                //Set source
                owner.layout.LoadItems(foundPaths, bitmaps);
            }
        }

        //Loads the images of a canvas and applies its settings
        private sealed class ImageLoadState
        {
            /// <summary>
            /// pendingPaths is read by position, and failedIndexes stores those positions so that
            /// ApplyItems can remove the same entries later.
            /// </summary>
            public ArrayList pendingPaths;
            public CanvasTool request;
            public ArrayList failedIndexes;
            public List<string> failedPaths;
            public BackgroundWorker worker;
            /// <summary>
            /// currentFile becomes the owner's status text once loading succeeds.
            /// </summary>
            public string currentFile;
            public MainWindow2 owner;

            internal void LoadImages(object sender, DoWorkEventArgs e)
            {
                var progress = ConstantTable.Get(26612); //Progress
                var index = ConstantTable.Get(26616); //Counter for each file

                // The count is re-read on every pass, and index advances by the constant at the
                // end of each pass.
                while (index < StaticHolder10.Invoke(pendingPaths))
                {
                    var path = (string)StaticHolder65.Invoke(pendingPaths, index);
                    var bitmap = owner.GetBitmapForFile(path);
                    if (bitmap != null)
                    {
                        //Valid image, add to bitmap cache
                        progress += ConstantTable.Get(26620);
                        // The cache is keyed by path, so the completion step can find each image
                        // by its path.
                        ServiceHolder66.Invoke(request.ImageCache, path, bitmap);
                    }
                    else
                    {
                        //Invalid image, remember its index and path
                        ServiceHolder50.Invoke(failedIndexes, index);
                        // A failed file is recorded twice: its position in failedIndexes and its
                        // path in failedPaths.
                        InstanceHolder125.Invoke(failedPaths, path);
                    }

                    // progress counts only successful loads and is reported after each file once
                    // it passes the threshold.
                    if (progress > ConstantTable.Get(26624)) Holder128.Invoke(worker, progress); //Report progress

                    index += ConstantTable.Get(26628);
                }
            }

            /// <summary>
            /// Runs the steps in this order: prune failures, load the request image, show the
            /// failure list, validate ticks, then apply state.
            /// </summary>
            internal void OnLoadImagesCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                Logger.HideLoading(); //End loading
                owner.BeginStatusUpdate(StringTable.Get(31513));

                var showFailures = ConstantTable.Get(26632) != 0;

                // The history entry is recorded before ApplyItems removes the failed items.
                if (StaticHolder10.Invoke(failedIndexes) > ConstantTable.Get(26636))
                {
                    //Remove missing images
                    showFailures = ConstantTable.Get(26640) != 0;
                    owner.RecordHistory(ConstantTable.Get(26644) != 0, ConstantTable.Get(26648) != 0, StringTable.Get(31542));
                    request.ApplyItems(failedIndexes);
                }

                // A failed request image adds its path to failedPaths, so the list can be
                // non-empty even when failedIndexes is empty.
                if (request.ImagePath != null)
                {
                    //Get image
                    var image = Logger.LoadBitmap(request.ImagePath, ConstantTable.Get(26652) != 0, ConstantTable.Get(26656));
                    if (image != null)
                    {
                        request.Image = image;
                        SingletonHolder93.Invoke(owner.PreviewImage, image);
                    }
                    else
                    {
                        //Image could not be loaded
                        InstanceHolder125.Invoke(failedPaths, request.ImagePath);
                        showFailures = ConstantTable.Get(26660) != 0;
                        owner.RecordHistory(ConstantTable.Get(26664) != 0, ConstantTable.Get(26668) != 0, StringTable.Get(31547));
                        // The image fields are cleared and IsLocked is reset from a constant when
                        // the image cannot be loaded.
                        request.ImagePath = null;
                        request.Image = null;
                        request.IsLocked = ConstantTable.Get(26672) != 0;
                    }
                }

                if (showFailures)
                {
                    // failedPaths goes through InstanceHolder083 before it is listed.
                    InstanceHolder083.Invoke(failedPaths);

                    //List the missing files
                    var builder = Holder56.Call();
                    {
                        // The enumerator is disposed in finally, even if appending to the builder
                        // throws; each path is followed by the separator string.
                        List<string>.Enumerator enumerator = Holder100.Invoke(failedPaths);
                        try
                        {
                            while (SingletonHolder83.Call(ref enumerator))
                            {
                                var failedPath = ServiceHolder71.Call(ref enumerator);
                                ServiceHolder114.Invoke(builder, failedPath);
                                ServiceHolder114.Invoke(builder, StringTable.Get(8426));
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }
                    }

                    // A new StartupDialog is created each time failures are shown and kept on the
                    // owner.
                    owner.startupDialog = new StartupDialog();
                    Holder26.Invoke(owner.startupDialog.messageText, Holder112.Invoke(builder));
                    // The dialog is shown only when Holder123 holds for the owner and the owner is
                    // not dirty; isDirty is reassigned from the constant table afterwards.
                    if (Holder123.Call(owner) && !owner.isDirty)
                    {
                        Logger.ShowLoading(StringTable.Get(31552)); //Start loading animation
                        InstanceHolder050.Invoke(owner.startupDialog, owner);
                        ServiceHolder107.Invoke(owner.startupDialog);
                        owner.isDirty = ConstantTable.Get(26676) != 0;
                    }

                    // The request's dirty flag is set whenever failures are listed, whether or not
                    // the dialog appeared.
                    request.IsDirty = ConstantTable.Get(26680) != 0;
                }

                //Validate index
                if (request.LastTicks < ConstantTable.Get(26684) || request.LastTicks > ConstantTable.Get(26688) ||
                    request.CreatedTicks < ConstantTable.Get(26692) || request.CreatedTicks > ConstantTable.Get(26696) ||
                    request.AccessedTicks < ConstantTable.Get(26700) || request.AccessedTicks > ConstantTable.Get(26704))
                {
                    // Out-of-range ticks end here, so window state, layout, status text, update
                    // info and the last HideLoading are all skipped.
                    owner.ShowOpenError();
                    return;
                }

                // The preset takes the three validated tick values, a stage and a flag from the
                // constant table.
                var preset = new ExportPreset(request.LastTicks, request.CreatedTicks,
                    (Stage)ConstantTable.Get(26708), request.AccessedTicks, ConstantTable.Get(26712) != 0, null);

                // Window state is applied before the layout, and the status text is set
                // afterwards.
                owner.ApplyWindowState(preset, ConstantTable.Get(26716) != 0);
                owner.ApplyLayout(request);
                owner.statusText = currentFile;

                //Assign UI elements
                owner.ShowUpdateInfo();
                // HideLoading was also called at the start of this handler.
                Logger.HideLoading();
            }
        }

        //Writes the encoded settings to the output file and returns the result
        private sealed partial class ChecksumState
        {
            /// <summary>
            /// OutputPath is the file to write and is returned in the result as the path.
            /// </summary>
            public string OutputPath;
            public MainWindow2 Owner;

            internal void WriteChecksum(object sender, DoWorkEventArgs e)
            {
                // The loading indicator is hidden at the start of the work method.
                Logger.HideLoading();

                // The file-type label is stored under the key that the completion handler reads as
                // its message.
                var fileType = Owner.GetFileTypeLabel(OutputPath);

                var result = ServiceHolder117.Call();
                SharedHolder05.Invoke(result, StringTable.Get(19644), fileType);
                // success keeps this initial value unless the type matches below.
                var success = ConstantTable.Get(26720) != 0;

                // Settings are encoded and written only for the file type matching this
                // string-table entry.
                if (Holder104.Invoke(fileType, StringTable.Get(11783)))
                {
                    try
                    {
                        var data = Owner.EncodeSettingsBlob();
                        StaticHolder95.Call(OutputPath, data);
                        success = ConstantTable.Get(26724) != 0;
                    }
                    catch (Exception)
                    {
                        // A failure in either encoding or writing ends here and sets success from
                        // the constant table.
                        success = ConstantTable.Get(26728) != 0;
                    }
                }

                // The dictionary carries no open-afterwards flag from here, so OnFileCheckCompleted
                // reads it as false.
                SharedHolder05.Invoke(result, StringTable.Get(19661), success); //Whether the file could be written is the success flag
                SharedHolder05.Invoke(result, StringTable.Get(19699), OutputPath);

                // The dictionary is stored on the event arguments, and the completion handler
                // reads it back through Holder61.
                InstanceHolder092.Invoke(e, result); //Return
            }
        }
    }
}
