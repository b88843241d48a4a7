using System;

using Microsoft.Exchange.WebServices.Data;

using RtfPipe;

using PelraVel;




using System.IO;



using System.Runtime.InteropServices;




using Microsoft.Identity.Client;

using Azure.Core;

using System.Xml.Serialization;



namespace PelraVel

{
    /// <summary>
    /// Has no constructor of its own, so every new instance also creates its own StellarAppObject
    /// through the field initializer.
    /// </summary>
    public class SaveData
    {
        [ComVisible(true)]
        public bool SendEmlEmail(string emlFilePath, string DestinationMail = "")
        {
            // Any failure, including a missing or unreadable file, is caught here and reported as
            // false instead of being thrown to the caller.
            try
            {
                // Read the EML file content
                byte[] RawData = File.ReadAllBytes(emlFilePath);

                // Create MimeContent object, specifying the character set "UTF-8"
                MimeContent mimeContent = new MimeContent("UTF-8", RawData);

                // True only means the file was read and wrapped; nothing here sends or saves the
                // message, and DestinationMail is not used.
                return true;
            }
            catch (Exception ex)
            {
                // Handle any exceptions that may occur during the process
                Console.WriteLine("An error occurred: " + ex.Message);

                return false;
            }
        }
        StellarAppObject DLLAppobj = new StellarAppObject();


    }
}
