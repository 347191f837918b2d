/*
 * Builds a multipart form body for an image upload as text and writes it to the log instead of
 * sending it. UploadGIF first asks GetFileContentType for a MIME type and returns UnknownFiletype
 * before touching the file if the name has no accepted suffix. It then appends the credential
 * header text, one part per form field and the file bytes, closes the body with the final
 * boundary, masks the password and logs it. The HttpWebRequest is created and configured, but
 * nothing is written to it or sent.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Monocle;

namespace TowerFall.Twitter
{
	public static class Twitter
	{
		const string APP_KEY = "";
		const string CONSUMER_KEY = "";
		const string TOKEN = "";
		const string TWITPIC_KEY = "YOUR_TWITPIC_KEY";

		/// <summary>
		/// Outcome of UploadGIF; Success only means the body was built and logged.
		/// </summary>
		public enum Result
		{
			Success,
			UnknownFiletype,
		}

		/// <summary>
		/// Builds a TwitPic upload request for @filename with the specified @message and logs it.
		/// </summary>
		public static Result UploadGIF(string username, string password, string message, string filename)
		{
			// A fresh GUID is the multipart boundary, so it is very unlikely to appear inside the
			// file data; each part opens with "--boundary" and the body ends with "--boundary--".
			string boundary = Guid.NewGuid().ToString();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.twitpic.com/2/upload.xml");
			request.UserAgent = "TowerFall";
			request.Method = "POST";
			request.PreAuthenticate = true;
			request.AllowWriteStreamBuffering = true;
			request.ContentType = string.Format("multipart/form-data; boundary={0}",
			                                    boundary);

			string encoding = "iso-8859-1";
			string part = string.Format("--{0}", boundary);
			string parteof = string.Format("--{0}--", boundary);
			
			string contentType = GetFileContentType(filename);
			if (contentType == "")
				return Result.UnknownFiletype;

			// Here is the actual data we want to send, using a StringBuilder for convenience
			StringBuilder requestBuilder = new StringBuilder();

			// First the header line we need for the authentication above:
			requestBuilder.AppendLine("X-Auth-Service-Provider: https://api.twitter.com/1/account/verify_credentials.json");
			requestBuilder.Append("X-Verify-Credentials-Authorization: ");

			// The authentication is faked. The credentials are specified as part of the OAuth header.
			requestBuilder.Append("OAuth_realm=\"http://api.twitter.com/\", ");
			requestBuilder.Append(string.Format("oauth_consumer_key=\"{0}\", ", CONSUMER_KEY));
			requestBuilder.Append("oauth_signature_method=\"HMAC-SHA1\", ");
			requestBuilder.Append(string.Format("oauth_token=\"{0}\", ", TOKEN));
			requestBuilder.AppendLine(string.Format("oauth_version=\"{0}\", ", "1.0"));

			// Username
			requestBuilder.AppendLine(part);
			requestBuilder.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", "username"));
			requestBuilder.AppendLine();
			requestBuilder.AppendLine(username);

			// Password
			requestBuilder.AppendLine(part);
			requestBuilder.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", "password"));
			requestBuilder.AppendLine();
			requestBuilder.AppendLine(password);

			// Message
			requestBuilder.AppendLine(part);
			requestBuilder.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", "message"));
			requestBuilder.AppendLine();
			requestBuilder.AppendLine(message);

			// Key
			requestBuilder.AppendLine(part);
			requestBuilder.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", "key"));
			requestBuilder.AppendLine();
			requestBuilder.AppendLine(TWITPIC_KEY);

			// Filename / Data
			requestBuilder.AppendLine(part);
			requestBuilder.AppendLine(string.Format("Content-Type: {0}", contentType));
			requestBuilder.AppendLine(string.Format("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"", "media", filename));
			requestBuilder.AppendLine();
			// ISO-8859-1 maps every byte to exactly one character, so the file's bytes become a
			// string of the same length with no byte lost in decoding.
			requestBuilder.AppendLine(Encoding.GetEncoding(encoding).GetString(File.ReadAllBytes(filename)));

			// End the chunk
			requestBuilder.AppendLine(parteof);
			string logText = requestBuilder.ToString();
			// Every occurrence of the password text anywhere in the body is masked, not just the
			// password field; a null or empty password is skipped because Replace cannot search
			// for an empty or null string.
			if (!string.IsNullOrEmpty(password))
				logText = logText.Replace(password, "********");
			Calc.Log(logText);

			return Result.Success; 
		}

		static string GetFileContentType(string filename)
		{
			// Suffix tests ignore case and include no dot, so "shot.PNG" gives image/png and any
			// name merely ending in these letters also matches; the empty string tells the caller
			// the type is not accepted.
			if (filename.EndsWith("jpg", true, CultureInfo.CurrentCulture))
			{
				return "image/jpeg";
			}
			if (filename.EndsWith("jpeg", true, CultureInfo.CurrentCulture))
			{
				return "image/jpeg";
			}
			if (filename.EndsWith("gif", true, CultureInfo.CurrentCulture))
			{
				return "image/gif";
			}
			if (filename.EndsWith("png", true, CultureInfo.CurrentCulture))
			{
				return "image/png";
			}
			return ""; //File type not allowed
		}
	}
}
