/*
 * A mutable record of one team's display strings: the constructor stores six strings, and each is
 * exposed through a get/set property with no checks.
 */
namespace SoccerServer
{
    public class TeamInfo
    {
        private string m_longName;
        private string m_code;
        private string m_city;
        private string m_name;
        private string m_nickname;
        private string m_controller;

        /// <summary>
        /// The parameter order is longname, code, name, city, nickname, controller, which differs
        /// from the field order; positional callers must pass name before city.
        /// </summary>
        public TeamInfo(string longname, string code, string name, string city, string nickname, string controller)
        {
            m_longName = longname;
            m_code = code;
            m_name = name;
            m_city = city;
            m_nickname = nickname;
            m_controller = controller;

        }

        public string longName
        {
            get { return m_longName; }
            set { m_longName = value; }
        }

        public string code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public string nickname
        {
            get { return m_nickname; }
            set { m_nickname = value; }
        }
        public string city
        {
            get { return m_city; }
            set { m_city = value; }
        }
        public string controller
        {
            get { return m_controller; }
            set { m_controller = value; }
        }
    }
}
