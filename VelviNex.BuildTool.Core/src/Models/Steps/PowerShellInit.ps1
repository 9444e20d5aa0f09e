# Runs before every script of the PowerShell step, in the same runspace.
# $context, $credentials, $task, $database and $package are set by the step.
