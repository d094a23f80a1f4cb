/*
 * Defines the exception for failed social requests, which carries an error code and, optionally,
 * an HTTP status and a retry delay alongside the message.
 */
using Alsatix.Client.Accessibility;
using System.Net;
using System.Net.Http.Json;
using Alsatix.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using Microsoft.AspNetCore.SignalR.Client;
#pragma warning disable CA1515
namespace Alsatix.Client;
/// <summary>
/// StatusCode and RetryAfter stay null when the caller omits them.
/// </summary>
public sealed class SocialRequestException:InvalidOperationException { public SocialRequestException(string code,string message,HttpStatusCode? statusCode=null,TimeSpan? retryAfter=null):base(message){Code=code;StatusCode=statusCode;RetryAfter=retryAfter;} public string Code {get;} public HttpStatusCode? StatusCode {get;} public TimeSpan? RetryAfter {get;} }
