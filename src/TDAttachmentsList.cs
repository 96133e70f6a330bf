/*
 * Declares the data contracts for a serialized list of attachments; each Attachment records one
 * file's local paths, server ids and publish state. The key from getKey joins the current space id
 * with the file and version ids. passwd has no DataMember, so data-contract serialization leaves
 * it out.
 */
using System;
using System.Runtime.Serialization;

namespace PriroVel {
	[DataContract]
	public class TDAttachmentsList
	{
		[DataMember]
		public Attachment[] Attachments;
	}

	[DataContract]
	public class Attachment
	{
		[DataMember]
		public String path;
		[DataMember]
		public String originalPath;
		[DataMember]
		public long fileId;
		[DataMember]
		public long versionId;
		[DataMember]
		public long expires;
		[NonSerialized]
		public String passwd;
		[DataMember]
		public String publishedName;
		[DataMember]
		public Boolean canDelete;
		[DataMember]
		public Boolean canUnpublish;
		[DataMember]
		public Boolean inlined;
		[DataMember]
		public String publishedUrl;
		[DataMember]
		public Boolean passwordProtected;
		[DataMember]
		public String publishExpiryTime;

		/// <summary>
		/// A null original path is stored as "". The int expires widens to long. fileId starts at 0
		/// and versionId keeps its default 0. Delete and unpublish start allowed, and the publish
		/// fields start empty.
		/// </summary>
		public Attachment(Boolean _inlined, String _filePath, String _originalFilePath, int _expires, String _passwd, String _publishedName)
		{
			this.inlined = _inlined;
			this.path = _filePath;
			if (_originalFilePath == null) {
				this.originalPath = "";
			}
			else {
				this.originalPath = _originalFilePath;
			}
			this.expires = _expires;
			this.passwd = _passwd;
			this.publishedName = _publishedName;
			fileId = 0L;
			canDelete = true;
			canUnpublish = true;
			publishedUrl = null;
			passwordProtected = false;
			publishExpiryTime = null;
		}

		/// <summary>
		/// The format is space:file:version; for example, space 7, file 42 and version 3 give
		/// "7:42:3".
		/// </summary>
		public String getKey()
		{
			return String.Format("{0}:{1}:{2}", TDConnectionInfo.SpaceId, fileId, versionId);
		}

	}

}
