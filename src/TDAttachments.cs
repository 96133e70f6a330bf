/*
 * Keeps one ticket's attachments in memory and loads and saves them as JSON with a data-contract
 * serializer. Adding an attachment first uploads the file over the connection from
 * TDConnectionInfo.getConnection, which each remote operation fetches on every call. Committing an
 * attachment clears its delete and unpublish flags. Purging then deletes or unpublishes every
 * attachment that still has one of those flags set. Attachments are looked up by exact string
 * comparison of their keys.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Linq;

namespace PriroVel
{
    public class TDAttachments
    {
        List<PriroVel.Attachment> attachments;

        /// <summary>
        /// A JSON document without an Attachments array gives an empty list, so the later loops and
        /// index lookups never meet a null list.
        /// </summary>
        public TDAttachments(string json)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TDAttachmentsList));
            MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(json));
            TDAttachmentsList attList = (TDAttachmentsList)ser.ReadObject(mem);

            if (attList.Attachments != null)
                attachments = attList.Attachments.ToList();
            else
                attachments = new List<PriroVel.Attachment>();
        }

        public string getAttachmentList()
        {
            // Writes the current list in the same JSON shape the constructor reads, so the output
            // can be passed back into a new instance.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TDAttachmentsList));

            MemoryStream mem = new MemoryStream();
            TDAttachmentsList attList = new TDAttachmentsList();
            attList.Attachments = attachments.ToArray();
            ser.WriteObject(mem, attList);
            return Encoding.UTF8.GetString(mem.ToArray());
        }

        /**
         * Adds an attachment to the list of attachmanets to be sent with a ticket
         */
        public Attachment addAttachment(bool inlined, string filePath, string originalFilePath, string originalFileName, int expires, string passwd, string publishedName, string addr = null)
        {
            // originalFileName is not given to the attachment itself; it only feeds the unique
            // name requested for the upload.
            Attachment att = new Attachment(inlined, filePath, originalFilePath, expires, passwd, publishedName);

            try
            {
                TDClient conn = TDConnectionInfo.getConnection();
                string uniqueFileName = conn.getUniqueName(originalFileName, addr);
                // If the upload reports failure or anything throws, null is returned and the
                // attachment is never added, so the list holds only uploaded files.
                if (!conn.uploadFile(ref att, addr, uniqueFileName))
                    return null;
            }
            catch (Exception e)
            {
                TDUtils.handleGernericException(e);
                return null;
            }
            attachments.Add(att);
            return att;
        }

        /**
         *  attachment keys have three parts separated by ':', the first one being the space id
         */
        public static bool isValidKey(string key)
        {
            if (key == null)
                return false;

            string[] parts = key.Split(':');
            int spaceId;
            // The key needs exactly three parts, and the first must parse to the current space id:
            // with space id 12, "12:a:b" passes, while "12:a" and "13:a:b" fail.
            if (parts.Count() == 3 && int.TryParse(parts[0], out spaceId) && spaceId == TDConnectionInfo.SpaceId)
                return true;
            else
                return false;

        }

        public void publishFile(ref PriroVel.Attachment att)
        {
            TDClient conn = TDConnectionInfo.getConnection();
            try
            {
                // Publishing is tried first with true; if that throws, it is retried once with
                // false, and an exception from the retry propagates to the caller.
                conn.publishAttachment(ref att, true);
            }
            catch
            {
                conn.publishAttachment(ref att, false);
            }
        }

        public void addComment(string comment, string key = null)
        {
            TDClient conn = TDConnectionInfo.getConnection();
            foreach (PriroVel.Attachment att in attachments)
            {
                // A null key adds the comment to every attachment in the list.
                if (key == null || att.getKey() == key)
                    conn.addComment(att, comment);
            }
        }

        public void addComment(string comment, ref Attachment att)
        {
            TDClient conn = TDConnectionInfo.getConnection();
            // Comments on the given attachment directly, whether or not it is in the list.
            conn.addComment(att, comment);
        }


        public void commitAttachment(string key)
        {
            string keys = "";
            foreach (PriroVel.Attachment att in attachments)
            {
                // Only the first match is marked. With both flags cleared, purgeAttachments and
                // deleteAttchment leave the remote file alone.
                if (att.getKey() == key)
                {
                    /*
                     *  Attachments that have been unpublished or verwijdert can't be reinstated
                     */
                    att.canDelete = false;
                    att.canUnpublish = false;
                    return;
                }

                // Keys are collected only for the log message, which is written only when no
                // attachment matches.
                keys = keys + att.getKey() + ";";
            }
            TDLogging.log("commitAttachment: Key \"" + key + "\" not found in:" + keys);
        }

        public void purgeAttachments()
        {
            TDClient conn = TDConnectionInfo.getConnection();
            // Walks backwards so RemoveAt does not shift entries not yet visited. Attachments with
            // neither flag set stay in the list.
            for (int index = attachments.Count - 1; index >= 0; index--)
            {
                PriroVel.Attachment att = attachments[index];
                // Deletion takes precedence over unpublishing when both flags are set.
                if (att.canDelete)
                {
                    conn.deleteFile(ref att);
                    attachments.RemoveAt(index);
                }
                else if (att.canUnpublish)
                {
                    conn.unpublishAttachment(ref att);
                    attachments.RemoveAt(index);
                }
            }
        }

        public void deleteAttchment(string key, bool deleteFromSpace = false)
        {
            TDClient conn = TDConnectionInfo.getConnection();
            for (int index = attachments.Count - 1; index >= 0; index--)
            {
                PriroVel.Attachment att = attachments[index];
                if (att.getKey() == key)
                {
                    // Without deleteFromSpace, only the list entry is removed and the remote file
                    // is left as it is.
                    if (deleteFromSpace)
                    {
                        if (att.canDelete)
                            conn.deleteFile(ref att);
                        else if (att.canUnpublish)
                            conn.unpublishAttachment(ref att);
                    }
                    attachments.RemoveAt(index);
                    break;
                }
            }
        }

        public PriroVel.Attachment getAttachmentAtIndex(int i)
        {
            // Only the upper bound is checked; a negative index throws from the list indexer.
            if (i >= attachments.Count)
                return null;
            return attachments[i];
        }

        public string getKeyAtIndex(int i)
        {
            if (i >= attachments.Count)
                return null;
            return attachments[i].getKey();
        }

    }
}
