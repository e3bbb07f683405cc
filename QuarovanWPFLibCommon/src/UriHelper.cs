/*
 * Turns path strings into Uri objects and answers existence, directory, combine, extension and
 * content questions for them. Local and UNC paths go through System.IO, and everything else goes
 * through WebRequest. Relative input is resolved against the process's current directory with
 * Path.GetFullPath; CreateUri does this for most of the string overloads. GetContents builds on
 * GetReader, which opens either a file or an HTTP response, and failures there surface as
 * ResourceException. The existence probes catch exceptions from the web request and answer false
 * instead of throwing.
 */
using System.IO;
using System.Net;
using System.Collections.Generic;
using System;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// Uri Helper
    /// </summary>
    public static class UriHelper
    {
        // -------------------------------------------------------------------
        /// <summary>
        /// Uri作成
        /// </summary>
        /// <param name="path"></param>
        public static System.Uri CreateUri(string path)
        {
            // relative or absolute
            var result = new Uri(path, UriKind.RelativeOrAbsolute);
            // An empty path stays an empty relative Uri, because Path.GetFullPath would throw on
            // an empty string; IsEmpty is how callers detect that case. A relative path such as
            // data\a.txt becomes a file Uri under the current directory.
            if (!result.IsAbsoluteUri
                && !string.IsNullOrEmpty(path))
            {
                // make absolute.
                result = new Uri(Path.GetFullPath(path), UriKind.Absolute);
            }
            return result;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Uriが空かどうか
        /// </summary>
        /// <param name="uri"></param>
        public static bool IsEmpty(System.Uri uri)
        {
            // Tests OriginalString, the text the Uri was built from, so it works the same for
            // relative and absolute Uris.
            return string.IsNullOrEmpty(uri.OriginalString);
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// 存在しているか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool Exists(string path)
        {
            // The Uri is built without resolving, so the relative-to-absolute step happens in the
            // Uri overload below.
            return Exists(new Uri(path, UriKind.RelativeOrAbsolute));
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// 存在しているか
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool Exists(System.Uri uri)
        {
            // The empty check comes before resolving because Path.GetFullPath throws on an empty
            // string.
            if (IsEmpty(uri))
            {
                return false;
            }
            // for file.
            if (!uri.IsAbsoluteUri)
            {
                // make absolute.
                uri = CreateUri(Path.GetFullPath(uri.OriginalString));
            }
            // File.Exists is false for a directory, so for local and UNC paths this overload
            // reports files only.
            if (uri.IsFile || uri.IsUnc)
            {
                // ファイル
                return File.Exists(uri.LocalPath);
            }

            // check to response.
            WebResponse response = null;
            try
            {
                // Any response obtained without an exception counts as existing. The finally block
                // closes the response both on success and on a WebException that carried one, and
                // every other failure ends in false.
                var request = WebRequest.Create(uri.AbsoluteUri);
                response = request.GetResponse();
                return true;
            }
            catch (WebException e)
            {
                response = e.Response;
            }
            catch
            {
                // nothing.
            }
            finally
            {
                if (response != null)
                {
                    // アクセス解放
                    response.Close();
                }
            }
            return false;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// ディレクトリを含むファイル名から、ディレクトリ名を取り出す
        /// </summary>
        /// <param name="path"></param>
        public static string GetDirectoryName(string path)
        {
            return GetDirectoryName(CreateUri(path));
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// ディレクトリを含むファイル名から、ディレクトリ名を取り出す
        /// </summary>
        /// <param name="uri"></param>
        public static string GetDirectoryName(System.Uri uri)
        {
            // for file.
            if (!uri.IsAbsoluteUri)
            {
                // make absolute.
                uri = CreateUri(Path.GetFullPath(uri.OriginalString));
            }

            if (UriHelper.IsEmpty(uri))
            {
                return string.Empty;
            }
            if (uri.IsFile || uri.IsUnc)
            {
                return Path.GetDirectoryName(uri.LocalPath);
            }

            // all with no file - host.
            string result = uri.GetLeftPart(UriPartial.Authority);
            foreach (string path in uri.Segments)
            {
                // 連続する非スラッシュ要素をチェック。
                if (path[path.Length - 1] != '/')
                {
                    // The first segment without a trailing slash is taken as the file name and
                    // ends the directory part, even if more segments follow.
                    break;
                }
                // append.
                result += path;
            }
            return result;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// ディレクトリの存在確認
        /// </summary>
        /// <param name="path"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        public static bool ExistsDirectory(string path, bool force)
        {
            return ExistsDirectory(CreateUri(path), force);
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// ディレクトリの存在確認
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        public static bool ExistsDirectory(System.Uri uri, bool force)
        {
            // for file.
            if (!uri.IsAbsoluteUri && !IsEmpty(uri))
            {
                // make absolute.
                uri = CreateUri(Path.GetFullPath(uri.OriginalString));
            }

            // Here the empty test is part of the resolve condition above, so an empty relative Uri
            // skips Path.GetFullPath and reaches this false.
            if (IsEmpty(uri))
            {
                // invailed.
                return false;
            }
            if (uri.IsFile || uri.IsUnc)
            {
                // Local and UNC paths are checked as directories only; if a file exists at that
                // path, the result is false.
                return Directory.Exists(uri.LocalPath);
            }
            // Without force, a non-file Uri is assumed to exist and no request is made.
            if (!force)
            {
                return true;
            }

            // 強制指定の場合『のみ』厳格なチェック
            WebResponse response = null;
            try
            {
                var request = WebRequest.Create(uri.AbsoluteUri);
                response = request.GetResponse();
                return true;
            }
            // 指定されたリソースが存在しないので、それ以外のエラーであれば
            // 存在しているものとみなす
            catch (WebException e)
            {
                response = e.Response;
                // [リモートサーバー(?)分かりません...]
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    // Only an HTTP protocol error with a status other than 404 counts as existing;
                    // for example, 403 Forbidden returns true. A 404, a timeout, a name resolution
                    // failure or a non-HTTP response falls through to false.
                    HttpWebResponse result = e.Response as HttpWebResponse;
                    if (result != null)
                    {
                        // 404 Not Found 以外
                        if (result.StatusCode != HttpStatusCode.NotFound)
                        {
                            // not 404s okay.
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // nothing.
            }
            finally
            {
                if (response != null)
                {
                    // アクセス解放
                    response.Close();
                }
            }
            // none.
            return false;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// ファイル名を付け足し
        /// </summary>
        /// <param name="path"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        public static string CombineFileName(string path, string append)
        {
            Uri uri = CreateUri(path);

            if (IsEmpty(uri))
            {
                // href is empty
                return string.Empty;
            }
            // for file
            if (uri.IsFile || uri.IsUnc)
            {
                // This combines with uri.LocalPath, not the original path string. Path.Combine
                // returns append alone if append is rooted.
                return Path.GetFullPath(Path.Combine(uri.LocalPath, append));
            }
            var result = new Uri(uri, append);
            return result.AbsoluteUri;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// フォルダ名を付け足し
        /// </summary>
        /// <param name="path"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        public static string CombineFolderName(string path, string append)
        {
            Uri uri = CreateUri(path);

            if (IsEmpty(uri))
            {
                // href is empty
                return string.Empty;
            }
            // for file
            if (uri.IsFile || uri.IsUnc)
            {
                // Path.Combine adds no trailing separator, so the file branch returns the folder
                // path without one, unlike the web branch.
                return Path.GetFullPath(Path.Combine(uri.LocalPath, append));
            }
            // 最後に / 対策
            if (!string.IsNullOrEmpty(append)
                && append[append.Length - 1] != '/')
            {
                append += "/";
            }
            var result = new Uri(uri, append);
            return result.AbsoluteUri;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// StreamReader Instance.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static StreamReader GetReader(string path)
        {
            // CreateUri resolves a non-empty relative path to a file Uri first, so such a path
            // always takes the file branch.
            var uri = CreateUri(path);
            if (uri.IsFile || uri.IsUnc)
            {
                try
                {
                    // Open failures are rethrown as ResourceException carrying the original path
                    // and the inner exception.
                    return new StreamReader(uri.LocalPath);
                }
                catch (System.Exception e)
                {
                    // error.
                    throw new ResourceException("File Open Error ("+path+")", e);
                }
            }
            else
            {
                try
                {
                    // Only an HttpWebRequest is configured and read. A scheme that yields another
                    // request type skips this block, and the method returns null. The 10000 ms
                    // timeout bounds the wait for GetResponse.
                    var request = WebRequest.Create(uri.AbsoluteUri) as HttpWebRequest;
                    if (request != null)
                    {
                        request.Timeout = 10000;
                        request.UserAgent = "Pencil Renderer";
                        return new StreamReader(request.GetResponse().GetResponseStream());
                    }
                }
                catch (System.Exception e)
                {
                    // error.
                    throw new ResourceException("Http-File Open Error (" + uri.AbsoluteUri + ")", e);
                }
            }
            // In GetContents, a null reader throws when its BaseStream is read, and that method
            // reports this as a ResourceException.
            return null;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// ディレクトリを含むファイル名から、拡張子を取り出す
        /// </summary>
        /// <param name="path"></param>
        public static string GetExtension(string path)
        {
            // Unlike the other helpers, this does not call CreateUri, so a relative path is not
            // resolved and goes straight to Path.GetExtension on the original string.
            var uri = new Uri(path, UriKind.RelativeOrAbsolute);
            if (UriHelper.IsEmpty(uri))
            {
                return string.Empty;
            }
            // for file.
            if (!uri.IsAbsoluteUri
                || uri.IsFile
                || uri.IsUnc)
            {
                return Path.GetExtension(path);
            }

            // クエリ部分を外す
            path = uri.Segments[uri.Segments.Length - 1];

            return Path.GetExtension(path);
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Uriの参照するデータを取得
        /// </summary>
        public static byte[] GetContents(string path)
        {
            try
            {
                var uri = CreateUri(path);

                int length = 0;
                var buffers = new List<byte[]>();
                using (var reader = GetReader(path))
                {
                    var stream = reader.BaseStream;
                    while (true)
                    {
                        // Chunks of up to 8192 bytes are copied into exactly sized arrays, so the
                        // list holds only the bytes actually read. The bytes come from BaseStream,
                        // so no text decoding is applied.
                        var buffer = new byte[8192];
                        // 読み込み
                        int actual = stream.Read(buffer, 0, buffer.Length);
                        length += actual;
                        // Stream.Read returns 0 only at the end of the stream; a smaller positive
                        // count is just a short read, and the loop continues.
                        if (actual == 0)
                        {
                            break;
                        }
                        var saved = new byte[actual];
                        Array.Copy(buffer, saved, actual);
                        buffers.Add(saved);
                    }
                }

                // 格納
                byte[] result = new byte[length];
                int index = 0;
                foreach (var buffer in buffers)
                {
                    // length equals the sum of the chunk sizes, so each chunk is copied whole. For
                    // example, chunks of 8192 and 1808 bytes fill a 10000-byte result at offsets 0
                    // and 8192.
                    int copy = Math.Min(length, buffer.Length);
                    Array.Copy(buffer, 0, result, index, copy);
                    length -= copy;
                    index += copy;
                }

                return result;
            }
            catch (System.Exception e)
            {
                // Every failure, including a ResourceException already thrown by GetReader, is
                // wrapped in a new ResourceException naming the path, with the original as the
                // inner exception.
                throw new ResourceException("Failed to Read URL Stream (" + path + ")", e);
            }
        }
    }
}
