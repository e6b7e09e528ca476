/*
 * No-op ILogIt whose twelve methods all have empty bodies, so every call is discarded.
 * LogItFactoryTestDouble always hands it out, and the override factory returns it once the
 * override has been cleared.
 */
using System;

namespace GARSALIA.Logging
{
    public class LogItTestDouble : ILogIt 
    {
        /// <summary>
        /// Nothing is stored, so a test cannot read back logged messages from this type.
        /// </summary>
        public void Trace(string message)
        { 

        }

        public void Trace(string message, Exception e)
        { 
        }
        
        public void Debug(string message)
        { 
        }
        
        public void Debug(string message, Exception e)
        { 
        }
        
        public void Info(string message)            
        { 
        }
        
        public void Info(string message, Exception e)
        {
        }
                
        public void Warn(string message)            
        { 
        }
        
        public void Warn(string message, Exception e)
        { 
        }
        
        public void Error(string message)           
        { 
        }
        
        public void Error(string message, Exception e)
        { 
        }
        
        public void Fatal(string message)           
        { 
        }
        
        public void Fatal(string message, Exception e)
        { 
        }
    }
}
