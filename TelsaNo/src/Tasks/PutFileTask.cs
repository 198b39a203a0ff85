/*
 * Declares PutFileTask, a public class with no members.
 */
using System.Security;
using TelsaNo.Topics.System;

namespace TelsaNo.Tasks
{
    public class PutFileTask
    {
    }
}
