#!/bin/bash
# Puts two users (Yamada Taro, Suzuki Hanako, with their e-mail addresses) in the module Users of the SugarCRM stand-in
# started by hand with SUGARCRM_USERS=admin:secret (see README), over set_entry.
set -e
url=${1:-http://127.0.0.1:8090/sugarcrm/service/v2/rest.php}
call() { curl -s "$url" -d input_type=JSON -d response_type=JSON --data-urlencode "method=$1" --data-urlencode "rest_data=$2"; }
session=$(call login "[{\"user_name\":\"admin\",\"password\":\"$(printf secret | md5sum | cut -d' ' -f1)\"}]" | sed 's/^{"id":"\([^"]*\)".*/\1/')
user() { call set_entry "{\"session\":\"$session\",\"module_name\":\"Users\",\"name_value_list\":{\"last_name\":\"$1\",\"first_name\":\"$2\",\"email1\":\"$3\"}}"; echo; }
user Yamada Taro taro@example.com
user Suzuki Hanako hanako@example.com
