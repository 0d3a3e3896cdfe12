/*
 * Holds six text fields describing a team and converts them to and from an XML element named
 * TeamTransInfo, with one child element per field. ObjectFromXMLString parses a string and fills a
 * new instance through FromXElement. It returns null after logging when parsing or reading throws.
 * ToXMLString serializes through ToXElement, and constructing from a TeamInfo copies five fields
 * while leaving Score empty.
 */
using System;
using System.Xml.Linq;

namespace SoccerServer
{
    public class TeamTransInfo
    {
        public static TeamTransInfo ObjectFromXMLString(string strXML)
        {
            TeamTransInfo teamTransInfo = null;
            try
            {
                XElement xel = XElement.Parse(strXML);
                if (xel != null)
                {
                    teamTransInfo = new TeamTransInfo();
                    teamTransInfo.FromXElement(xel);
                }
            }
            catch (Exception ex)
            {
                // A partly filled instance is dropped here, so callers get either a fully read
                // object or null.
                teamTransInfo = null;
                MineRia.ErrorLog.Log(MineRia.ErrorLogType.Normal,
                    "Unable to decode TeamTransInfo from string. Reason: " + ex.Message);
            }

            return teamTransInfo;
        }

        public String Name = String.Empty;
        public String Code = String.Empty;
        public String City = String.Empty;
        public String Nickname = String.Empty;
        public String Longname = String.Empty;
        public String Score = String.Empty;

        public TeamTransInfo(TeamInfo oTeamInfo)
        {
            // A null TeamInfo leaves every field at its empty-string initializer instead of
            // throwing.
            if (oTeamInfo != null)
            {
                Name = oTeamInfo.name;
                Code = oTeamInfo.code;
                City = oTeamInfo.city;
                Nickname = oTeamInfo.nickname;
                Longname = oTeamInfo.longName;
                Score = String.Empty;
            }
        }

        public TeamTransInfo()
        {
        }

        /// <summary>
        /// Score is not a parameter and keeps its empty-string initializer.
        /// </summary>
        public TeamTransInfo(String strName, String strCode, String strCity, String strNickname, String strLongname)
        {
            Name = strName;
            Code = strCode;
            City = strCity;
            Nickname = strNickname;
            Longname = strLongname;
        }

        public XElement ToXElement()
        {
            XElement xelInfo = new XElement("TeamTransInfo");

            xelInfo.Add(new XElement("Name", Name));
            xelInfo.Add(new XElement("Code", Code));
            xelInfo.Add(new XElement("City", City));
            xelInfo.Add(new XElement("Nickname", Nickname));
            xelInfo.Add(new XElement("Longname", Longname));
            xelInfo.Add(new XElement("Score", Score));

            return xelInfo;
        }

        public void FromXElement(XElement xelInfo)
        {
            // Each field is read from the child element of the same name that ToXElement writes. A
            // missing child gives an empty string rather than an exception, so XML with only some
            // of the six elements still loads.
            var xel = xelInfo.Element("Name");
            Name = xel != null ? xel.Value.ToString() : String.Empty;
            xel = xelInfo.Element("Code");
            Code = xel != null ? xel.Value.ToString() : String.Empty;
            xel = xelInfo.Element("City");
            City = xel != null ? xel.Value.ToString() : String.Empty;
            xel = xelInfo.Element("Nickname");
            Nickname = xel != null ? xel.Value.ToString() : String.Empty;
            xel = xelInfo.Element("Longname");
            Longname = xel != null ? xel.Value.ToString() : String.Empty;
            xel = xelInfo.Element("Score");
            Score = xel != null ? xel.Value.ToString() : String.Empty;
        }
        public String ToXMLString()
        {
            XElement xelInfo = ToXElement();
            // The text that XElement.ToString returns is well-formed XML, so ObjectFromXMLString
            // can parse it back into an equivalent object.
            return xelInfo.ToString();
        }
    }
}
