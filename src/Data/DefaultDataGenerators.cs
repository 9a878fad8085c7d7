/*
 * Supplies the built-in data generators, each registered under one or more keywords by the
 * DataGenerator attribute and each producing a fresh string per Execute call. Most wrap a Faker
 * method for names, addresses, phone numbers and companies. The rest use
 * Membership.GeneratePassword, Guid formatting, a cryptographic random byte source or the current
 * clock. None reads the run or input arguments, so repeated calls give independent values.
 * RandomId16Generator derives from RandomId8Generator only to share CreateRandomString.
 */
using System;
using System.Security.Cryptography;
using System.Web.Security;
using SelroRix.Automation.Common;
using SelroRix.Automation.Framework.Models;

namespace SelroRix.Automation.Framework.Data
{
    [DataGenerator("email", HelpText = "Generates a random email address")]
    public sealed class EmailDataGenerator : DataGenerator
    {
        public EmailDataGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Internet.Email();
        }
    }

    [DataGenerator("username", HelpText = "Generates a random username")]
    public sealed class UserNameGenerator : DataGenerator
    {
        public UserNameGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Internet.UserName();
        }
    }

    [DataGenerator("firstname", HelpText = "Generates a random first name")]
    public sealed class FirstNameGenerator : DataGenerator
    {
        public FirstNameGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Name.First();
        }
    }

    [DataGenerator("lastname", HelpText = "Generates a random last name")]
    public sealed class LastNameGenerator : DataGenerator
    {
        public LastNameGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Name.Last();
        }
    }

    [DataGenerator("fullname", HelpText = "Generates a random full name")]
    public sealed class FullNameGenerator : DataGenerator
    {
        public FullNameGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Name.FullName();
        }
    }

    [DataGenerator("password", HelpText = "Generates a random password")]
    public sealed class PasswordGenerator : DataGenerator
    {
        public PasswordGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            // Requests a password 8 characters long with at least 2 non-alphanumeric characters;
            // the call throws if the second number ever exceeds the first.
            return Membership.GeneratePassword(8, 2);
        }
    }

    /// <summary>
    /// The 'phone' and 'mobile' keywords are aliases for the same generator and format.
    /// </summary>
    [DataGenerator("phone", "mobile", HelpText = "Generates a random phone number")]
    public sealed class PhoneNumberGenerator : DataGenerator
    {
        public PhoneNumberGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Phone.Number();
        }
    }

    [DataGenerator("company", HelpText = "Generates a random company name")]
    public sealed class CompanyDataGenerator : DataGenerator
    {
        public CompanyDataGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Company.Name();
        }
    }

    [DataGenerator("streetaddress", "street", HelpText = "Generates a random street address")]
    public sealed class StreetAddressGenerator : DataGenerator
    {
        public StreetAddressGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.StreetAddress();
        }
    }

    [DataGenerator("city", HelpText = "Generates a random city name")]
    public sealed class CityGenerator : DataGenerator
    {
        public CityGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.City();
        }
    }

    [DataGenerator("secondaryaddress", HelpText = "Generates a random secondary address")]
    public sealed class SecondaryAddressGenerator : DataGenerator
    {
        public SecondaryAddressGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.SecondaryAddress();
        }
    }

    /// <summary>
    /// Faker's ZipCode gives the US format; UK codes come from the separate generator below.
    /// </summary>
    [DataGenerator("zipcode", "postcode", HelpText = "Generates a random US post/zip code")]
    public sealed class ZipCodeGenerator : DataGenerator
    {
        public ZipCodeGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.ZipCode();
        }
    }


    /// <summary>
    /// 'ukzipcode' and 'ukpostcode' both select this class.
    /// </summary>
    [DataGenerator("ukzipcode", "ukpostcode", HelpText = "Generates a random UK post code")]
    public sealed class UKZipCodeGenerator : DataGenerator
    {
        public UKZipCodeGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.UkPostCode();
        }
    }

    [DataGenerator("ukcounty", "ukstate", HelpText = "Generates a random UK county/state name")]
    public sealed class UKStateGenerator : DataGenerator
    {
        public UKStateGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Faker.Address.UkCounty();
        }
    }

    /// <summary>
    /// The 'N' format prints the 128-bit GUID as 32 hex digits without hyphens, which is where the
    /// 32-character length comes from.
    /// </summary>
    [DataGenerator("guid", "randomid32", HelpText = "Generates a random alpha numeric value with 32 characters in length")]
    public sealed class RandomId32Generator : DataGenerator
    {
        public RandomId32Generator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    /// <summary>
    /// The base class is RandomId8Generator only so that CreateRandomString can be reused; the
    /// override of Execute with 16 is its sole change.
    /// </summary>
    [DataGenerator("randomid16", HelpText = "Generates a random alpha numeric value with 16 characters in length")]
    public class RandomId16Generator : RandomId8Generator
    {
        public RandomId16Generator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            return CreateRandomString(16);
        }
    }

    [DataGenerator("randomid8", HelpText = "Generates a random alpha numeric value with 8 characters in length")]
    public class RandomId8Generator : DataGenerator
    {
        public RandomId8Generator(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Calls the shared helper with 8, which draws four random bytes.
        /// </summary>
        public override string Execute(TestSuiteRun run, string input)
        {
            return CreateRandomString(8);
        }

        /// <summary>
        /// Builds a hex string from length/2 cryptographically random bytes. For length 8, four
        /// bytes print through BitConverter as four dash-separated uppercase hex pairs (11
        /// characters), and stripping the dashes leaves exactly 8. Odd lengths round down, so 7
        /// gives 6 characters, and 0 gives an empty string.
        /// </summary>
        protected string CreateRandomString(int length)
        {
            // Each call creates its own provider and disposes it as soon as the bytes are drawn.
            using (var cryptoProvider = new RNGCryptoServiceProvider())
            {
                byte[] data = new byte[length / 2];
                cryptoProvider.GetBytes(data);
                return BitConverter.ToString(data).Replace("-", string.Empty);
            }
        }
    }

    [DataGenerator("ticks", "unixepoch", HelpText = "Returns the number of milliseconds elapsed since 1970-01-01")]
    public class TickGenerator : DataGenerator
    {
        public TickGenerator(IServiceProvider provider) : base(provider)
        {
        }

        public override string Execute(TestSuiteRun run, string input)
        {
            // Returns whole seconds since the Unix epoch as a decimal string; ToUnixTimeSeconds
            // works from the UTC instant, so the local time zone does not change the value.
            return DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
        }
    }
}
