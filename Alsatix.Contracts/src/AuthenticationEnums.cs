using System.Text.Json.Serialization;

namespace Alsatix.Contracts;
