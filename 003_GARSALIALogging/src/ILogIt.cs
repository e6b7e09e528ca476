/*
 * Defines a six-level logging contract, Trace through Fatal, with a plain overload and an
 * exception overload for each level; every logger in this code implements it.
 */
using System;

namespace GARSALIA.Logging
{
    public interface ILogIt
    {
        void Trace(string message);
        void Trace(string message,Exception e);
        void Debug(string message);
        void Debug(string message, Exception e);
        void Info(string message);
        void Info(string message, Exception e);
        void Warn(string message);
        void Warn(string message, Exception e);
        void Error(string message);
        void Error(string message, Exception e);
        void Fatal(string message);
        void Fatal(string message, Exception e);
    }
}
