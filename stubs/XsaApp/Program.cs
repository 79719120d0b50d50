// Stand-in for the instrument application, a host program that is not on this machine. Built
// with its native launcher, it runs as a process named Agilent.SA.xSA until it is ended.
using System.Threading;

Thread.Sleep(Timeout.Infinite);
