/*
 * Fetches a promotion list from the server and turns it into image_info records. GetJSON extends
 * WebObject. refresh reads the country from a config file, sends a request whose query names the
 * product line and, if set, the country, then deserializes the shared response text into
 * image_infos. The constructor calls refresh, so a new instance already holds the list. If
 * deserialization fails, the list stays empty from the earlier Clear.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelvoVo
{
    public class GetJSON : WebObject
    {
        /// <summary>
        /// Static, so each refresh replaces the one reader shared by every GetJSON instance.
        /// </summary>
        public static IniFile _IniFile;
        public List<image_info> image_infos = new List<image_info>();

        public GetJSON()
        {
            refresh();
        }

        public void refresh()
        {
            // Cleared first so a failed parse leaves an empty list rather than stale entries.
            image_infos.Clear();
            _IniFile = new IniFile("C:\\PELRAVEL\\VelvoVo\\VelvoVo.cfg");
            string cntry = _IniFile.IniReadValue("Register", "Country");
            if (!String.IsNullOrEmpty(cntry))
            {
                WebClientRequest("product_line=mb&country=" + cntry);
            }
            else
            {
                WebClientRequest("product_line=mb");
            }
            try
            {
                image_infos = JsonDeserialize<List<image_info>>(sResponseData);
            }
            catch (SerializationException)
            {
                return;
            }
        }
    }

    [DataContract]
    public class image_info 
    {
        [DataMember(Name = "product_line")]
        public string product_line { get; set; }
        [DataMember(Name = "type")]
        public string type { get; set; }
        [DataMember(Name = "thumbnail")]
        public string thumbnail { get; set; }
        [DataMember(Name = "banner")]
        public string banner { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "landing_page")]
        public string landing_page { get; set; }
        [DataMember(Name = "register_url")]
        public string register_url { get; set; }
        [DataMember(Name = "sdate")]
        public string sdate { get; set; }
        [DataMember(Name = "edate")]
        public string edate { get; set; }
    }
}
