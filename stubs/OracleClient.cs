// Stand-in for System.Data.OracleClient, which is not served: only the members that the program calls.
// The connection is a handle; the commands are run by the IntexReptServBLClient stand-in.
using System.Collections.Generic;

namespace System.Data.OracleClient
{
    public enum OracleType
    {
        NVarChar
    }

    public class OracleParameter
    {
        public string ParameterName;
        public object Value;
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        /// <summary>
        /// Ignores oracleType; System.Data.OracleClient sets the parameter type.
        /// </summary>
        public OracleParameter Add(string parameterName, OracleType oracleType)
        {
            OracleParameter parameter = new OracleParameter();
            parameter.ParameterName = parameterName;
            Add(parameter);
            return parameter;
        }
    }

    public class OracleCommand
    {
        public string CommandText;
        public readonly OracleParameterCollection Parameters = new OracleParameterCollection();
    }

    public class OracleConnection
    {
        public OracleCommand CreateCommand()
        {
            return new OracleCommand();
        }

        public void Close()
        {
        }
    }
}
