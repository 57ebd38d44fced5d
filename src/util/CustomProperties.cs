/*
 * Settings object of four string properties (image path, icon path, title and version), each
 * starting empty; the shared instance in Global.cProperties makes values set there visible
 * process-wide.
 */
using System;

namespace SysFrame.util
{
    public class CustomProperties
    {
        private string _ImagePath = "";

        public string ImagePath
        {
            get { return _ImagePath; }
            set { _ImagePath = value; }
        }

        private string _IconPath = "";

        public string IconPath
        {
            get { return _IconPath; }
            set { _IconPath = value; }
        }

        private string _Title = "";

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        private string _Version = "";

        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }
       
    }
}
