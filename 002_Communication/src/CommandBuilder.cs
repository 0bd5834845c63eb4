using System;
using System.Text;
using System.Globalization;

namespace Communication
{
    public sealed class CommandBuilder : IDisposable
    {
        public CommandBuilder() 
	    { 
		    m_command = new StringBuilder();
	    }


	    /// <summary>
	    /// After Dispose, ToString and Add throw because the builder is null.
	    /// </summary>
	    public void Dispose()
	    {
		    m_command = null;
	    }


	    // Transform the generated command to a string.
	    public override string ToString()
	    {
		    // The trailing space from the last Add is trimmed, and a carriage return ends the
		    // command. For example, Add("A") and Add("B") give "A B\r".
		    return m_command.ToString().Trim() + '\r';
	    }


	    // Add a keyword or parameter to the CommandBuilder
	    public void Add(string commandFragment)
	    {
		    m_command.Append(string.Format(CultureInfo.InvariantCulture, "{0}{1}", commandFragment, ' '));
	    }


	    private StringBuilder m_command;
    }
}
