/*
 * Cuts an absolute URL down to scheme, authority and the path segments before the first
 * culture-named segment, dropping query and fragment.
 */
using System;
using System.Globalization;

namespace TalviMex.Manager.Network
{
    public static class UrlUtility
    {
        public static string PrepareWorkingServerUrl(string url)
        {
            Uri valid_uri;
            // Non-absolute strings come back unchanged.
            if (!Uri.TryCreate(url, UriKind.Absolute, out valid_uri))
                return url;


            string working_server_url = valid_uri.Scheme + "://" + valid_uri.Authority;

            string path = valid_uri.AbsolutePath.Trim(new char[] { '/' });

            if (path.Length > 0)
            {
                string[] segments = path.Split(new char[] { '/' });

                int i;
                for (i = 0; i < segments.Length; i++)
                {
                    string segment = segments[i];
                    if (segment.IndexOf('-') >= 0)
                    {
                        try
                        {
                            new CultureInfo(segment);
                        }
                        catch
                        {
                            continue;
                        }
                        break;
                    }
                }

                if (i > 0)
                {
                    working_server_url += "/" + string.Join("/", segments, 0, i);
                }
            }
            return working_server_url;
        }
    }
}
