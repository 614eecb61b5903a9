using System;

namespace Dollhouse
{
    /// <summary>
    /// One credit of the red carpet: a job title and the name of who held it.
    /// </summary>
    [Serializable]
    public class JobPost
    {
        public string jobTitle;
        public string name;
    }
}
