# Checks Get-MyTag and IsEc2 through the built module, against the EC2 stand-in in stubs/ec2.py.
$ErrorActionPreference = 'Stop'
$root = Split-Path $PSScriptRoot
$port = 8765
$env:AWS_EC2_METADATA_SERVICE_ENDPOINT = $env:AWS_ENDPOINT_URL_EC2 = "http://127.0.0.1:$port"
$env:AWS_ACCESS_KEY_ID = $env:AWS_SECRET_ACCESS_KEY = 'test'
$stub = Start-Process python3 "$root/stubs/ec2.py", $port, "$root/stubs/instances.json", i-0a1b2c3d -PassThru
for ($i = 0; $i -lt 50 -and -not (Test-Connection 127.0.0.1 -TcpPort $port -Quiet); $i++) { Start-Sleep -Milliseconds 100 }
Import-Module "$root/src/MyEc2Instance/bin/Debug/netstandard2.0/MyEc2Instance.dll"
$passed = $failed = 0
function Check($name, $test)
{
    $ok = try { & $test } catch { $_ }
    if ($ok -eq $true) { $script:passed++ } else { $script:failed++; "FAIL: $name $ok" }
}

Check 'a tag is found whatever the case of its key' { (Get-MyTag -Name name) -eq 'web-01' }
Check 'a missing tag is null' { $null -eq (Get-MyTag -Name Nope) }
Check 'a blank tag is null' { $null -eq (Get-MyTag -Name Owner) }
Check 'an empty name is refused' { try { Get-MyTag -Name '' } catch [Management.Automation.ParameterBindingException] { $true } }
$reader = [EnvironmentSettings.EC2EnvironmentReader]::new()
Check 'IsEc2 while the metadata service answers' { $reader.IsEc2() }
Stop-Process $stub; $stub.WaitForExit()
Check 'IsEc2 when nothing answers' { -not $reader.IsEc2() }
"$passed passed, $failed failed"
exit [int]($failed -gt 0)
